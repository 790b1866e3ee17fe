/*
 * Declares the per-frame contract: update by elapsed milliseconds, draw, release resources.
 */
namespace Obdalor
{
	public interface VDGameObject
	{
		void Update(double elapsedMilliseconds);
		void Draw();
		void Shutdown();
	}
}

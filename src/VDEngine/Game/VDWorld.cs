/*
 * Declares a world type whose constructor and player-move method run no code.
 */
using Obdalor.DirectX;

namespace VDEngine.Game
{
	class VDWorld
	{
		public VDWorld()
		{

		}

		public void MovePlayerRight()
		{

		}
	}
}

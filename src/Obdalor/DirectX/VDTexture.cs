/*
 * Builds a fixed quad of two triangles in the z=0 plane and loads one texture for it from a
 * relative file path, exposing both for a caller to draw. The quad's width follows the aspect
 * ratio passed to the constructor.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
namespace Obdalor.DirectX
{
    public class VDTexture
    {
        #region Member Variables
        CustomVertex.PositionTextured[] _vertices;
        Texture _texture;
        Device _device;
        float _aspectRatio;
        #endregion

        #region Constructors
        public VDTexture(Device device, float aspectRatio)
        {
            _device = device;
            _aspectRatio = aspectRatio;
            TemporaryLoadTextures();
        }
        #endregion
        #region Properties
        public Texture Texture
        {
            get { return _texture; }
        }
        public CustomVertex.PositionTextured[] Vertices
        {
            get { return _vertices; }
        }
        #endregion

        #region Functions
        public void LoadTexture()
        {
        }
        public void TemporaryLoadTextures()
        {
            // Six vertices form two triangles, 0-1-2 and 3-4-5. They cover X of plus or minus 5
            // times the aspect ratio and Y of plus or minus 5, so at 4/3 the X range is about plus
            // or minus 6.67. Tu is 0 at positive X and 1 at negative X, and Tv is 0 at the top
            // edge.
            _vertices = new CustomVertex.PositionTextured[6];
            _vertices[0].Position = new Vector3( 5.0f * _aspectRatio,  5.0f, 0f);
            _vertices[0].Tu = 0f;
            _vertices[0].Tv = 0f;
            
            _vertices[1].Position = new Vector3(-5.0f * _aspectRatio, -5.0f, 0f);
            _vertices[1].Tu = 1f;
            _vertices[1].Tv = 1f;
            _vertices[2].Position = new Vector3( 5.0f * _aspectRatio, -5.0f, 0f);
            _vertices[2].Tu = 0f;
            _vertices[2].Tv = 1f;
            _vertices[3].Position = new Vector3(-5.0f * _aspectRatio, -5.0f, 0f);
            _vertices[3].Tu = 1f;
            _vertices[3].Tv = 1f;
            _vertices[4].Position = new Vector3( 5.0f * _aspectRatio,  5.0f, 0f);
            _vertices[4].Tu = 0f;
            _vertices[4].Tv = 0f;
            _vertices[5].Position = new Vector3(-5.0f * _aspectRatio,  5.0f, 0f);
            _vertices[5].Tu = 1f;
            _vertices[5].Tv = 0f;
            _texture = TextureLoader.FromFile(_device, "../../texture1.bmp");
        }
        public void Shutdown()
        {
            // The texture is nulled after disposal, so a second Shutdown skips it.
            if (_texture != null)
            {
                _texture.Dispose();
                _texture = null;
            }
        }
        #endregion
    }
}

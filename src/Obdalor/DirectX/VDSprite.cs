/*
 * Draws a textured 2D sprite through the sprite object held by VDGraphics, using a position, a
 * color and a source rectangle, and exposes a collision box placed at the sprite's position. The
 * constructor loads the texture and takes its top surface's size for the sprite size, the source
 * area and the collision box. Draw rebuilds the scale transform and then draws, and Shutdown
 * releases the texture.
 */
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace Obdalor.DirectX
{
    public class VDSprite : VDGameObject
    {
        #region Member Variables
        private VDGraphics _graphics;
        
        private Texture _texture;
        private string _textureName;
        private Microsoft.DirectX.Direct3D.Sprite _sprite;
        
        private bool _visible;
        private bool _transparent;
        
        private SizeF _size;
        private Vector3 _position;
        private Vector3 _center;
        private Vector3 _velocity;
        private Color _color;
        private Rectangle _sourceRectangle;
        private Rectangle _collisionRectangle;

        private Matrix _transform;
        #endregion
        
        #region Constructors
        public VDSprite(VDGraphics graphics)
        {
            _graphics = graphics;
            _texture = TextureLoader.FromFile(graphics.Device, "../../SpriteDrawings.bmp");
            _textureName = string.Empty;
            // Level 0 is read only for its dimensions and is disposed once they have been copied.
            Surface surface = _texture.GetSurfaceLevel(0);
            _sprite = _graphics.Sprite;
            
            _visible = true;
            _transparent = true;
            
            _size = new SizeF(surface.Description.Width, surface.Description.Height);
            _position = new Vector3(0f, 0f, 0f);
            _center = new Vector3(0f, 0f, 0f);
            _velocity = new Vector3(0f, 0f, 0f);
            _color = Color.White;
            _sourceRectangle = new Rectangle(0, 0, surface.Description.Width, surface.Description.Height);
            _collisionRectangle = _sourceRectangle;
            surface.Dispose();

            _transform = Matrix.Identity;
        }
        #endregion

        #region Properties
        public bool Visible
        {
            get { return _visible; }
        }

        public bool Transparent
        {
            get { return _transparent; }
        }

        public Rectangle CollisionRectangle
        {
            get
            {
                // The stored collision box is relative to the sprite, and this shifts it by the
                // position truncated to int. For example, position (10.7, 5) with box (0,0,32,32)
                // gives (10,5,32,32).
                return new Rectangle((int)_position.X + _collisionRectangle.Left,
                                     (int)_position.Y + _collisionRectangle.Top,
                                     _collisionRectangle.Width,
                                     _collisionRectangle.Height);
            }
        }
        #endregion
        #region Functions
        public void ScalingTransformation()
        {
            float scaleX = 1.0f;
            float scaleY = 1.0f;
            // Scale is the displayed size over the source size on each axis, so a width of 64 over
            // 32 gives 2. The X factor is then multiplied by the graphics aspect ratio, so 2 at
            // 1.333 becomes about 2.67.
            if (this._size.Width != _sourceRectangle.Width)
            {
                scaleX = this._size.Width / _sourceRectangle.Width;
            }
            if (this._size.Height != _sourceRectangle.Height)
            {
                scaleY = this._size.Height / _sourceRectangle.Height;
            }
            _transform = Matrix.Scaling(scaleX * _graphics.AspectRatio, scaleY,1);
        }
        public void Update(double elapsedMilliseconds)
        {
        }
        public void Draw()
        {
            ScalingTransformation();
            // The transform is set on the sprite object from VDGraphics right before drawing, so
            // each sprite's scale applies to its own draw call.
            _sprite.Transform = _transform;
            _sprite.Draw(_texture, _sourceRectangle, _center, _position, _color);
        }
        public void Shutdown()
        {
            // Only the texture is released here; the sprite object came from VDGraphics.
            if (_texture != null)
            {
                _texture.Dispose();
                _texture = null;
            }
        }
        #endregion
    }
}

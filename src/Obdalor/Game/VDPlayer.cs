/*
 * Tracks the player's view direction and position. Mouse-look input turns the direction, and
 * movement commands step the position in the XZ plane along that direction, scaled by velocity and
 * elapsed time.
 */
using System;
using Obdalor.DirectX;
using Microsoft.DirectX;

namespace Obdalor.Game
{
    public class VDPlayer
    {
        #region Member Variables
        private float _velocity;
        /// <summary>
        /// X is the heading angle in radians that Move uses. Y also builds up from vertical mouse
        /// input, but Move does not read it.
        /// </summary>
        private Vector2 _direction;
        private Vector3 _location;
        #endregion
        #region Constructors
        public VDPlayer()
        {
            _velocity = 1f;
            _direction = new Vector2(0f, 0f);
            _location = new Vector3(0f, 0f, 0f);
        }
        #endregion
        #region Properties
        public float Velocity
        {
            set { _velocity = value; }
            get { return _velocity; }
        }
        public Vector2 Direction
        {
            get { return _direction; }
        }
        public Vector3 Location
        {
            get { return _location; }
        }
        #endregion

        public void UpdateDirection(VDGraphics.MouseLook mouseDirection, int mouseSpeed)
        {
            switch (mouseDirection)
            {
                case VDGraphics.MouseLook.Stasis:
                    break;
                case VDGraphics.MouseLook.Up:
                    // Each mouse unit turns the view by 0.01 radians. The sign comes from the
                    // direction, not from the speed, which is made positive. Example: Left with a
                    // speed of -5 lowers X by 0.05.
                    _direction.Y += 0.01f * Math.Abs(mouseSpeed);
                    break;
                case VDGraphics.MouseLook.Down:
                    _direction.Y -= 0.01f * Math.Abs(mouseSpeed);
                    break;
                case VDGraphics.MouseLook.Left:
                    _direction.X -= 0.01f * Math.Abs(mouseSpeed);
                    break;
                case VDGraphics.MouseLook.Right:
                    _direction.X += 0.01f * Math.Abs(mouseSpeed);
                    break;
            }
        }
        public void Move(Movement movement, double elapsedTime)
        {
            switch (movement)
            {
                case Movement.Forward:
                    // Forward steps along (sin X, cos X), so heading 0 moves along +Z. At velocity
                    // 1 with 0.016 elapsed, Z grows by 0.016. The engine passes elapsed time in
                    // seconds.
                    _location.X += (float)Math.Sin(_direction.X) * _velocity * (float)elapsedTime;
                    _location.Z += (float)Math.Cos(_direction.X) * _velocity * (float)elapsedTime;
                    break;
                case Movement.Backward:
                    _location.X -= (float)Math.Sin(_direction.X) * _velocity * (float)elapsedTime;
                    _location.Z -= (float)Math.Cos(_direction.X) * _velocity * (float)elapsedTime;
                    break;
                case Movement.StrafeLeft:
                    // Strafing uses the heading plus a quarter turn, so at heading 0 a right
                    // strafe adds to X and a left strafe subtracts from X.
                    _location.X -= (float)Math.Sin(_direction.X + (Math.PI / 2)) * _velocity * (float)elapsedTime;
                    _location.Z -= (float)Math.Cos(_direction.X + (Math.PI / 2)) * _velocity * (float)elapsedTime;
                    break;
                case Movement.StrafeRight:
                    _location.X += (float)Math.Sin(_direction.X + (Math.PI / 2)) * _velocity * (float)elapsedTime;
                    _location.Z += (float)Math.Cos(_direction.X + (Math.PI / 2)) * _velocity * (float)elapsedTime;
                    break;
                default:
                    break;
            }
        }
        #region Member Objects
        public enum Movement
        {
            Forward,
            Backward,
            StrafeLeft,
            StrafeRight
        }
        #endregion
    }
}

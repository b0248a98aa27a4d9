/*
 * Moves a kinematic body each physics frame. Gravity and an optional jump lift build the vertical
 * speed, and the walk vector steers the horizontal speed toward MaxSpeed. A one-frame
 * TemporaryVelocity is applied in a separate slide first. Subclasses supply input through
 * GetWalkVector, and StartJumping arms a timer that _PhysicsProcess counts down.
 */
using System.Collections.Generic;
using Godot;
using PetKar.Events;
using SpaceGameBase.Util;

namespace PetKar.Entities
{
    public class Character : KinematicBody
    {
        public Vector3 Velocity { get; set; }
        public Vector3 TemporaryVelocity { get; set; }
        public Vector3 Snap { get; set; } = new Vector3(0, 0.01f, 0);

        public Dictionary<string, object> StateData { get; } = new Dictionary<string, object>();
        
        public float Gravity { get; set; } = 1;
        public float BaseJumpStrength { get; set; } = 3;
        public float MaxJumpLength { get; set; } = 0.3f;
        public float MaxSpeed { get; set; } = 10;
        public float Acceleration { get; set; } = 2;
        public float Deacceleration { get; set; } = 10;

        /// <summary>
        /// Seconds of jump lift left. While it is positive the jump is active and floor snapping is
        /// off.
        /// </summary>
        private float jumping = 0;

        protected RayCast rayCast;

        public override string ToString()
        {
            return "Character@" + base.ToString();
        }

        public void StartJumping()
        {
            jumping = MaxJumpLength;
        }

        public void StopJumping()
        {
            jumping = 0;
        }

        public bool IsActivelyJumping()
        {
            return jumping > 0;
        }
        
        public virtual Vector2 GetWalkVector()
        {
            return new Vector2();
        }

        public override void _Ready()
        {
            rayCast = GetNode<RayCast>("RayCast");
        }

        public override void _PhysicsProcess(float delta)
        {
            
            Vector3 temp = Velocity;
            // Gravity is subtracted once per frame and is not scaled by delta. It builds up in
            // Velocity because the slide result is stored back.
            temp.y -= Gravity;
            
            if (jumping > 0)
            {
                temp.y += BaseJumpStrength;
                jumping = Mathf.Max(jumping - delta, 0);
            }


            Vector2 walk = GetWalkVector();
            Vector2 hVelocity = new Vector2(temp.x, temp.z);
            Vector2 target = walk * MaxSpeed;
            // Moving along the current horizontal direction uses Acceleration. Reversing, or
            // stopping (a zero walk vector gives a dot product of 0), uses Deacceleration. For
            // example, with delta 0.016 and Deacceleration 10, each frame closes 16% of the gap to
            // the target.
            float acceleration = walk.Dot(hVelocity) > 0 ? Acceleration : Deacceleration;
            hVelocity = hVelocity.LinearInterpolate(target, acceleration * delta);
            temp = new Vector3(hVelocity.x, temp.y, hVelocity.y);
            
            // TemporaryVelocity, which movement areas add to, is slid on its own and then cleared.
            // It moves the body for this frame without entering the stored Velocity.
            MoveAndSlideWithSnap(TemporaryVelocity, jumping > 0 ? Vector3.Zero : Snap, new Vector3(0, 1, 0));
            TemporaryVelocity = Vector3.Zero;

            // Snap is turned off during a jump so the body can leave the floor. 0.785398 is the
            // maximum floor angle, pi/4.
            Velocity = MoveAndSlideWithSnap(temp, jumping > 0 ? Vector3.Zero : Snap, new Vector3(0, 1, 0), false, 4, 0.785398f, true);
        }
    }
}

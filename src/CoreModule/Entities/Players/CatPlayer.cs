/*
 * Drives the cat model's AnimationPlayer from the player's state. While the player is parented
 * under a Vehicle, each frame plays a sitting idle, speeds it up with vehicle speed and copies the
 * vehicle mesh's rotation. On foot, each frame picks a clip from speed band, direction, swimming
 * and floor contact, and turns the model toward its motion. Clips that don't loop raise
 * animation_finished, and AnimationFinished then chains the next clip: falls into the fall loop,
 * landings into idle or walk, and idles into random idle variants. Clips are addressed by the
 * numeric value of CatAnimation, formatted into the clip name, and AggressionStart serves as the
 * "leave the current clip alone" value.
 */
using System;
using Godot;
using PetKar.Entities;
using PetKar.CoreModule.Entities;
using Object = Godot.Object;

namespace PetKar.CoreModule.Entities.Players
{
    public class CatPlayer : Player
    {
        /// <summary>
        /// Assigned in _Ready; _Process and AnimationFinished both use it without a null check.
        /// </summary>
        private AnimationPlayer anim;

        /// <summary>
        /// Remembers whether the previous frame was on a vehicle, so SitIdle1 starts only on the
        /// first mounted frame instead of restarting every frame.
        /// </summary>
        private bool wasOnVehicle = false;

        public override void _Ready()
        {
            base._Ready();

            anim = GetNode<AnimationPlayer>("cat/AnimationPlayer");

            // Only these clips loop. All others play once and end, which raises animation_finished
            // and lets AnimationFinished pick what follows.
            CatAnimation[] loop = new CatAnimation[] { CatAnimation.AggressionLoop, CatAnimation.CrouchIdleLoop, CatAnimation.DrinkLoop, CatAnimation.EatLoop, CatAnimation.LieLoop, CatAnimation.SleepLoop, CatAnimation.RunForwardInPlace, CatAnimation.RunLeftInPlace, CatAnimation.RunRightInPlace, CatAnimation.TrotForwardInPlace, CatAnimation.TrotLeftInPlace, CatAnimation.TrotRightInPlace, CatAnimation.TurnLeftInPlace, CatAnimation.TurnRightInPlace, CatAnimation.WalkBackInPlace, CatAnimation.WalkBackLeftInPlace, CatAnimation.WalkBackRightInPlace, CatAnimation.WalkForwardInPlace, CatAnimation.WalkLeftInPlace, CatAnimation.WalkRightInPlace, CatAnimation.FallLow, CatAnimation.FallHigh, CatAnimation.SwimIdle };
            foreach (var l in loop)
                anim.GetAnimation(GetAnimationName(l)).Loop = true;

            anim.Play(GetAnimationName(CatAnimation.Idle1));

            anim.Connect("animation_finished", this, nameof(AnimationFinished));
        }

        public override void _Process(float delta)
        {
            base._Process(delta);

            // A Vehicle parent means the cat is riding; any other parent means it is on foot.
            var asVehicle = GetParentOrNull<Vehicle>();
            if (asVehicle != null)
            {
                if (!wasOnVehicle)
                    anim.Play(GetAnimationName(CatAnimation.SitIdle1));
                // Playback gains 1× for every 30 units of vehicle speed; for example, a speed of
                // 15 gives 1.5×.
                anim.PlaybackSpeed = 1 + asVehicle.Velocity.Length() / 30;

                Spatial meshHolder = asVehicle.GetNode<Spatial>("MeshHolder");
                // The cat model takes the rotation of the vehicle's mesh holder, so it turns with
                // the vehicle's visuals.
                GetNode<Spatial>("cat").Rotation = meshHolder.Rotation;

                wasOnVehicle = true;
            }
            else
            {
                // Undoes the vehicle-speed scaling as soon as the cat is on foot.
                anim.PlaybackSpeed = 1;

                // Determine whether in swim mode
                bool swimming = rayCast.GetCollider() is Node collideNode && collideNode.Name.EndsWith("WaterCollide");

                // Determine speed
                int speedCase = 0;
                // The horizontal velocity (x, z) as a 2D vector, rotated by the body's yaw; every
                // speed and direction test below reads this vector.
                Vector2 realVelocity = new Vector2(Velocity.x, Velocity.z).Rotated(Rotation.y);
                // Speed bands against MaxSpeed: at least 90% is 3 (run), at least 50% is 2 (trot),
                // above 0.1 is 1 (walk), otherwise 0. For example, MaxSpeed 10 and speed 6 give
                // band 2.
                if (realVelocity.Length() >= MaxSpeed * 0.9f)
                    speedCase = 3;
                else if (realVelocity.Length() >= MaxSpeed * 0.5f)
                    speedCase = 2;
                else if (realVelocity.Length() > 0.1f)
                    speedCase = 1;

                // Determine direction
                int directionHorizontal = 1;
                // Horizontal direction is 0 when the normalized x is below -0.5, 2 when it is
                // above 0.5, and 1 in between.
                if (realVelocity.Normalized().x < -0.5)
                    directionHorizontal = 0;
                else if (realVelocity.Normalized().x > 0.5)
                    directionHorizontal = 2;
                int directionVertical = 1;
                // Vertical direction is 2 for a clearly negative y, 0 for a clearly positive y,
                // and 1 when y is near zero. Together with the horizontal value, 1 and 1 means no
                // clear direction.
                if (!Mathf.IsZeroApprox(realVelocity.y) && realVelocity.y < 0)
                    directionVertical = 2;
                else if (!Mathf.IsZeroApprox(realVelocity.y) && realVelocity.y > 0)
                    directionVertical = 0;

                // Determine action
                int action = 1;

                // Default
                CatAnimation chosenAnimation = CatAnimation.AggressionStart;
                // Stays 0 unless a forward clip is built below; the model's yaw is set to this
                // whenever a new clip is played.
                float rotTarget = 0;

                // Override - MOVEMENT
                if (speedCase > 0 && !(directionHorizontal == 1 && directionVertical == 1))
                {
                    // The clip name is put together as gait, then direction, then "InPlace". For
                    // example, band 2 with a non-zero vertical direction gives
                    // "TrotForwardInPlace".
                    string acAnim = "Walk";
                    switch (speedCase)
                    {
                        case 2:
                            acAnim = "Trot";
                            break;
                        case 3:
                            acAnim = "Run";
                            break;
                    }
                    // Swimming replaces the gait, so all three speed bands use the same swim
                    // clips.
                    if (swimming)
                        acAnim = "Swim";

                    if (directionVertical == 1)
                    {
                        switch (action)
                        {
                            case 0:
                                acAnim += "TurnLeft";
                                break;
                            case 2:
                                acAnim += "TurnRight";
                                break;
                        }
                    }
                    else
                    {
                        acAnim += "Forward";
                        // The model's yaw in degrees is 90 minus the velocity's angle. A velocity
                        // along +y (angle 90°) gives 0, and one along +x (angle 0°) gives 90.
                        rotTarget = 90 + -Mathf.Rad2Deg(realVelocity.Normalized().Angle());
                    }

                    acAnim += "InPlace";

                    // Swimming with no direction suffix yields "SwimInPlace", which matches no
                    // clip, so it maps to the swim idle.
                    if (acAnim == "SwimInPlace")
                        acAnim = "SwimIdle";

                    // Names that match no enum member, such as "WalkInPlace" or "TrotInPlace",
                    // keep the current animation.
                    if (Enum.TryParse(acAnim, out CatAnimation parsed))
                        chosenAnimation = parsed;
                }
                else
                {
                    // Override - IDLE/OTHERS
                    chosenAnimation = swimming ? CatAnimation.SwimIdle : CatAnimation.Idle1;

                    // With nothing playing, GetAnimationIndex returns AggressionStart. If an
                    // Idle1–Idle4 clip is already running, the sentinel lets it finish, so
                    // AnimationFinished can choose the next idle variant.
                    int curI = (int)GetAnimationIndex(anim.CurrentAnimation);
                    if (curI >= (int)CatAnimation.Idle1 && curI <= (int)CatAnimation.Idle4)
                        chosenAnimation = CatAnimation.AggressionStart;
                }

                // In the air, an active jump leaves the current clip alone. A downward fall plays
                // FallEdgeInPlace once, but a FallLow or FallHigh loop that is already running is
                // kept.
                if (!IsOnFloor())
                {
                    if (IsActivelyJumping())
                    {
                        // Skip anims for jumps
                    }
                    else if (Velocity.y < 0)
                    {
                        chosenAnimation = CatAnimation.FallEdgeInPlace;
                        if (anim.CurrentAnimation == GetAnimationName(CatAnimation.FallLow) || anim.CurrentAnimation == GetAnimationName(CatAnimation.FallHigh))
                            chosenAnimation = CatAnimation.AggressionStart;
                    }
                }
                // Touching the floor during a fall clip, or while FallLand runs, selects FallLand.
                // It stays selected until AnimationFinished replaces it.
                if (IsOnFloor() && (anim.CurrentAnimation == GetAnimationName(CatAnimation.FallLow) || anim.CurrentAnimation == GetAnimationName(CatAnimation.FallHigh)
                    || anim.CurrentAnimation == GetAnimationName(CatAnimation.FallLand)))
                {
                    chosenAnimation = CatAnimation.FallLand;
                }

                // AggressionStart means no change, so both the clip and the model's yaw are left
                // as they are.
                if (chosenAnimation != CatAnimation.AggressionStart)
                {
                    anim.Play(GetAnimationName(chosenAnimation));
                    // Only the model's yaw follows rotTarget; pitch and roll are copied from the
                    // body.
                    GetNode<Spatial>("cat").RotationDegrees = new Vector3(RotationDegrees.x, rotTarget, RotationDegrees.z);
                }

                // Cleared so the next mount starts SitIdle1 again.
                wasOnVehicle = false;
            }
        }

        public void AnimationFinished(string animName)
        {
            // Only clips that don't loop reach here, because looping clips never finish.
            CatAnimation ind = GetAnimationIndex(animName);
            switch (ind)
            {
                case CatAnimation.FallEdgeInPlace:
                    // The one-shot edge fall leads into the looping FallHigh.
                    anim.Play(GetAnimationName(CatAnimation.FallHigh));
                    break;
                case CatAnimation.FallLand:
                    // Uses the same rotated horizontal velocity as _Process. A landing at
                    // near-zero speed goes to Idle1; any other landing goes to WalkForwardInPlace.
                    Vector2 realVelocity = new Vector2(Velocity.x, Velocity.z);
                    realVelocity = realVelocity.Rotated(Rotation.y);
                    if (Mathf.IsZeroApprox(realVelocity.Length()))
                        anim.Play(GetAnimationName(CatAnimation.Idle1));
                    else
                        anim.Play(GetAnimationName(CatAnimation.WalkForwardInPlace));
                    break;
                case CatAnimation.Idle1:
                case CatAnimation.Idle2:
                case CatAnimation.Idle3:
                case CatAnimation.Idle4:
                    // Each Randf call is a fresh draw, so Idle1 has a 60% chance, Idle2 and Idle3
                    // have 0.4 × 0.8 × 0.5 = 16% each, and Idle4 has 0.4 × 0.2 = 8%.
                    if (GD.Randf() <= 0.6f)
                        anim.Play(GetAnimationName(CatAnimation.Idle1));
                    else if (GD.Randf() < 0.8f)
                        anim.Play(GD.Randf() < 0.5f ? GetAnimationName(CatAnimation.Idle2) : GetAnimationName(CatAnimation.Idle3));
                    else
                        anim.Play(GetAnimationName(CatAnimation.Idle4));
                    break;
                case CatAnimation.SitIdle1:
                case CatAnimation.SitIdle2:
                case CatAnimation.SitIdle3:
                    // SitIdle1 is chosen 80% of the time; SitIdle2 and SitIdle3 get 10% each.
                    if (GD.Randf() <= 0.8f)
                        anim.Play(GetAnimationName(CatAnimation.SitIdle1));
                    else
                        anim.Play(GD.Randf() < 0.5f ? GetAnimationName(CatAnimation.SitIdle2) : GetAnimationName(CatAnimation.SitIdle3));
                    break;

            }
        }

        /// <summary>
        /// Reads the three digits that follow "Arm_Cat" (characters 7 to 9) as the enum value; for
        /// example, "Arm_Cat012|Unreal Take|Base Layer" gives 12. An empty name, meaning nothing is
        /// playing, maps to AggressionStart.
        /// </summary>
        private CatAnimation GetAnimationIndex(string name) => name == "" ? CatAnimation.AggressionStart : (CatAnimation)int.Parse(name.Substring(7, 3));
        private string GetAnimationName(CatAnimation anim)
        {
            // The "000" format pads to three digits, so 7 becomes "007", matching the fixed-width
            // parse in GetAnimationIndex.
            string curAnim = ((int)anim).ToString("000");
            return $"Arm_Cat{curAnim}|Unreal Take|Base Layer";
        }

        /// <summary>
        /// Each member's value is the number in its clip name, counted from 1, so members must keep
        /// their order: inserting or removing one shifts the name of every later clip.
        /// AggressionStart, value 1, also serves as the "no change" value in _Process.
        /// </summary>
        enum CatAnimation
        {
            AggressionStart = 1,
            AggressionEnd,
            AggressionLoop,
            Attack1,
            Attack2,
            Attack3,
            AttackCrouchInPlace,
            AttackCrouchRunMotion,
            AttackDouble,
            AttackLeft,
            AttackRight,
            AttackRunInPlace,
            AttackRunRunMotion,
            AttackTrotInPlace,
            AttackTrotRunMotion,
            CaressIdle,
            CaressLie,
            CaressSit,
            CrouchBackInPlace,
            CrouchBackRunMotion,
            CrouchBackLeftInPlace,
            CrouchBackLeftRunMotion,
            CrouchBackRightInPlace,
            CrouchBackRightRunMotion,
            CrouchForwardInPlace,
            CrouchForwardRunMotion,
            CrouchIdleEnd,
            CrouchIdleLoop,
            CrouchIdleStart,
            CrouchLeftInPlace,
            CrouchLeftRunMotion,
            CrouchRightInPlace,
            CrouchRightRunMotion,
            CrouchTurnLeftInPlace,
            CrouchTurnLeftRunMotion,
            CrouchTurnRightInPlace,
            CrouchTurnRightInMotion,
            Death1,
            Death2,
            Death3,
            DrinkEatEnd,
            DrinkEatStart,
            DrinkLoop,
            EatLoop,
            FallEdgeInPlace,
            FallEdgeRunMotion,
            FallHigh,
            FallLand,
            FallLow,
            FearInPlace,
            FearRunMotion,
            HitA,
            HitB,
            HitF,
            HitM,
            Idle1,
            Idle2,
            Idle3,
            Idle4,
            JumpInPlace,
            JumpRunInPlace,
            JumpRunRunMotion,
            JumpTrotInPlace,
            JumpTrotRunMotion,
            JumpUpInPlace,
            JumpUpLongInPlace,
            JumpUpLongRunMotion,
            JumpUpRunMotion,
            LieEnd,
            LieLoop,
            LieStart,
            LieStartSit,
            RunForwardInPlace,
            RunForwardRunMotion,
            RunLeftInPlace,
            RunLeftRunMotion,
            RunRightInPlace,
            RunRightRunMotion,
            SitEnd,
            SitIdle1,
            SitIdle2,
            SitIdle3,
            SitStart,
            SitStartLie,
            SleepEnd,
            SleepLoop,
            SleepStart,
            SwimBackInPlace,
            SwimBackRunMotion,
            SwimBackLeftInPlace,
            SwimBackLeftRunMotion,
            SwimBackRightInPlace,
            SwimBackRightRunMotion,
            SwimForwardInPlace,
            SwimForwardRunMotion,
            SwimIdle,
            SwimLeftInPlace,
            SwimLeftRunMotion,
            SwimRightInPlace,
            SwimRightRunMotion,
            SwimTurnLeftInPlace,
            SwimTurnLeftRunMotion,
            SwimTurnRightInPlace,
            SwimTurnRightRunMotion,
            TrotForwardInPlace,
            TrotForwardRunMotion,
            TrotLeftInPlace,
            TrotLeftRunMotion,
            TrotRightInPlace,
            TrotRightRunMotion,
            Turn90LeftInPlace,
            Turn90LeftRunMotion,
            Turn90RightInPlace,
            Turn90RightRunMotion,
            Turn180LeftInPlace,
            Turn180LeftRunMotion,
            Turn180RightInPlace,
            Turn180RightRunMotion,
            TurnLeftInPlace,
            TurnLeftRunMotion,
            TurnRightInPlace,
            TurnRightRunMotion,
            WalkBackInPlace,
            WalkBackRunMotion,
            WalkBackLeftInPlace,
            WalkBackLeftRunMotion,
            WalkBackRightInPlace,
            WalkBackRightRunMotion,
            WalkForwardInPlace,
            WalkForwardRunMotion,
            WalkLeftInPlace,
            WalkLeftRunMotion,
            WalkRightInPlace,
            WalkRightRunMotion,
        }

    }
}

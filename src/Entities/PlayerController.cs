/*
 * A Viewport that drives its ActivePlayer from that player's joypad each frame. The left stick and
 * button 2 walk and jump. While riding, buttons 1, 0 and 2 brake, use power and dismount. The
 * right stick moves the camera arm: tweened to a fixed view behind the vehicle while riding,
 * rotated freely on foot. Each frame it also sizes itself to its container, refreshes the speed
 * and health HUD labels, and keeps an ability under AbilityAnchor.
 */
using System;
using Godot;
using PetKar.Events;

namespace PetKar.Entities
{
    public class PlayerController : Viewport
    {
        private Player _activePlayer;

        public Player ActivePlayer
        {
            get => _activePlayer;
            // Moving the RemoteTransform target from the old player to this viewport's Camera
            // hands the camera over. The new value must not be null, because its node is read at
            // once.
            set
            {
                if (_activePlayer != null)
                {
                    RemoteTransform rt2 = _activePlayer.GetNode<RemoteTransform>("CameraArm/RemoteTransform");
                    rt2.RemotePath = null;
                }

                _activePlayer = value;

                RemoteTransform rt = _activePlayer.GetNode<RemoteTransform>("CameraArm/RemoteTransform");
                rt.RemotePath = GetNode("Camera").GetPath();
            }
        }

        /// <summary>
        /// Created in code and added as a child in _Ready, before any interpolation uses it.
        /// </summary>
        private Tween tween = new Tween();

        public override void _Ready()
        {
            AddChild(tween);
            Events.PlayerEvents.InitializePlayerController.Invoke(this);
        }

        public override void _Process(float delta)
        {
            // Null when the player is on foot. It decides which control branches run below.
            var v = ActivePlayer.GetParent() as Vehicle;

            float pitch = Input.GetJoyAxis(ActivePlayer.PlayerIndex, 1);
            float roll = Input.GetJoyAxis(ActivePlayer.PlayerIndex, 0);

            // Stick axes are negated and turned by the player's yaw, so walking is relative to the
            // way the player faces. A deflection under 0.1 counts as none.
            Vector2 walkVec = new Vector2(-roll, -pitch);
            if (walkVec.Length() < 0.1f) walkVec = Vector2.Zero;
            else walkVec = walkVec.Rotated(-ActivePlayer.Rotation.y);

            ActivePlayer.WalkVector = walkVec;
            if (Input.IsJoyButtonPressed(ActivePlayer.PlayerIndex, 2))
            {
                // Holding the button starts a jump only from the floor. Releasing it cuts the jump
                // short.
                if (!ActivePlayer.IsActivelyJumping() && ActivePlayer.IsOnFloor())
                    ActivePlayer.StartJumping();
            }
            else
            {
                if (ActivePlayer.IsActivelyJumping())
                    ActivePlayer.StopJumping();
            }

            if (v != null)
            {
                ActivePlayer.VehicleBraking = Input.IsJoyButtonPressed(ActivePlayer.PlayerIndex, 1);
                ActivePlayer.UsingPower = Input.IsJoyButtonPressed(ActivePlayer.PlayerIndex, 0);
                // Button 2 also dismounts. The player's global transform is saved before the
                // vehicle is freed, then restored and raised 3 units.
                if (Input.IsJoyButtonPressed(ActivePlayer.PlayerIndex, 2))
                {
                    Transform t = ActivePlayer.GlobalTransform;
                    v.Rider = null;
                    v.QueueFree();
                    ActivePlayer.GlobalTransform = t;
                    ActivePlayer.Translate(new Vector3(0, 3, 0));
                }
            }

            float RX = -Input.GetJoyAxis(ActivePlayer.PlayerIndex, 3);
            float RY = -Input.GetJoyAxis(ActivePlayer.PlayerIndex, 2);

            Vector2 vec = new Vector2(RY, RX);

            // Each right-stick axis is zeroed on its own when under 0.3, as a dead zone.
            if (Math.Abs(vec.x) < 0.3)
                vec.x = 0;
            if (Math.Abs(vec.y) < 0.3)
                vec.y = 0;

            if (v != null)
            {
                SpringArm cameraArm = ActivePlayer.GetNode<SpringArm>("CameraArm");
                cameraArm.RotationDegrees = new Vector3(cameraArm.RotationDegrees.x,
                    cameraArm.RotationDegrees.y, cameraArm.RotationDegrees.z);
                int vertAngle = 0;

                // While riding, the arm eases over 0.1 s toward pitch -30 and yaw -180, offset by
                // up to 40 and 50 degrees by the stick. For example, vec.y of 1 gives pitch -70.
                tween.InterpolateProperty(cameraArm, "rotation_degrees:x", null,
                    vertAngle - 30 - vec.y * 40, 0.1f, Tween.TransitionType.Linear, Tween.EaseType.InOut);
                tween.InterpolateProperty(cameraArm, "rotation_degrees:y", null, -180 + vec.x * 50, 0.1f,
                    Tween.TransitionType.Linear, Tween.EaseType.InOut);
                tween.Start();
            }
            else
            {
                SpringArm cameraArm = ActivePlayer.GetNode<SpringArm>("CameraArm");
                Vector3 v3 = cameraArm.RotationDegrees;
                // On foot, pitch moves 3 degrees per frame, clamped between -90 and 0. The
                // horizontal stick turns the player body itself.
                v3.x += vec.y * 3;
                if (v3.x > 0) v3.x = 0;
                if (v3.x < -90) v3.x = -90;
                cameraArm.RotationDegrees = new Vector3(v3.x, v3.y, v3.z);
                ActivePlayer.RotateY(Mathf.Deg2Rad(vec.x * 3));
            }

            UpdateHud();


            Node anchor = ActivePlayer.GetNode("AbilityAnchor");
            // An empty anchor gets the test ability scene. Otherwise every Ability child has its
            // Lifetime reset to 10 each frame.
            if (anchor.GetChildCount() == 0)
            {
                anchor.AddChild(
                    ((PackedScene) GD.Load(
                        "res://module/fenberex.PetKAR.CoreModule/Abilities/TestAbility.tscn")).Instance());
            }
            else
            {
                foreach (var child in anchor.GetChildren())
                {
                    var ab = child as Ability;
                    if (ab != null) ab.Lifetime = 10;
                }
            }
        }

        /// <summary>
        /// Places the container at its anchor fractions of the root window and gives the viewport
        /// and HUD the same size. For example, horizontal anchors 0.5 to 1 on a window 1920 wide
        /// give x 960 and width 960.
        /// </summary>
        private void UpdateHud()
        {
            var parent = GetParent<ViewportContainer>();
            var hud = GetNode<Control>("PlayerHUD/HUD");
            if (parent != null)
            {
                var vp = GetTree().Root;
                Vector2 pos = vp.Size * new Vector2(parent.AnchorLeft, parent.AnchorTop);
                Vector2 size = vp.Size * new Vector2(parent.AnchorRight - parent.AnchorLeft, parent.AnchorBottom - parent.AnchorTop);
                parent.RectPosition = pos;
                Size = hud.RectSize = parent.RectSize = size;
            }

            var vehicle = ActivePlayer.GetParent() as Vehicle;

            var speedLabel = hud.GetNode<Label>("SpeedContainer/Label");
            if (vehicle == null)
            {
                speedLabel.Text = "Speed: n/a\nCharge: n/a";
            }
            else
            {
                int speed = (int) Mathf.Round(vehicle.Velocity.Length());
                int chargePercent = (int) (vehicle.boostPercent * 100);
                speedLabel.Text = $"Speed: {speed}\nCharge: {chargePercent}%";
            }

            // Sets the container's left margin to minus the label width minus 16, so it follows
            // the text's current width.
            speedLabel.GetParent<Control>().MarginLeft = -speedLabel.RectSize.x - 16;

            var healthLabel = hud.GetNode<Label>("HealthContainer/Label");
            if (vehicle == null)
                healthLabel.Text = "Health: n/a";
            else
            {
                // HealthPercent is a fraction of MaxHealth, truncated. For example, 0.5 of 100
                // shows 50/100.
                int health = (int) (vehicle.HealthPercent * vehicle.BasicStats.MaxHealth);
                int maxHealth = (int) vehicle.BasicStats.MaxHealth;
                healthLabel.Text = $"Health: {health}/{maxHealth}";
            }
            healthLabel.GetParent<Control>().MarginLeft = -healthLabel.RectSize.x - 16;
        }
    }
}

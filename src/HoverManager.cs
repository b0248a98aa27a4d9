/*
 * Routes virtual-cursor hover, scroll and click to Godot controls. A weak table keeps a count of
 * the cursors over each control, so MouseEnter is sent when the first cursor arrives and MouseExit
 * when the last one leaves. Movement finds the control under the cursor through a lookup function
 * the caller supplies. Scroll and Click act on whatever CurrentlyOver the last Movement or Clear
 * left behind.
 */
using System;
using System.Runtime.CompilerServices;
using Godot;
using PetKar.Util;

namespace PetKar
{
    public class HoverManager
    {
        /// <summary>
        /// Detaches the cursor from its control and drops that control's count. Because
        /// CurrentlyOver becomes null, the next Movement skips the decrement instead of releasing
        /// the same control twice.
        /// </summary>
        public void Clear( VirtualCursor cursor )
        {
            var oldCon = cursor.CurrentlyOver;
            cursor.CurrentlyOver = null;
            if ( oldCon != null && hovers.TryGetValue( oldCon, out var holder ) )
            {
                --holder.Value;
                if ( holder.Value <= 0 )
                {
                    oldCon.Notification( Godot.Control.NotificationMouseExit );
                }
            }
        }

        /// <summary>
        /// The hand-over happens even when the control doesn't change. With one cursor the count
        /// goes 1 to 0 and then 0 to 1, so MouseExit and then MouseEnter are sent again.
        /// </summary>
        public void Movement( VirtualCursor cursor, Func< Vector2, Godot.Control > FindControlUnder )
        {
            var oldCon = cursor.CurrentlyOver;
            cursor.CurrentlyOver = FindControlUnder( cursor.GlobalPosition );
            if ( oldCon != null && hovers.TryGetValue( oldCon, out var holder ) )
            {
                if ( --holder.Value <= 0 )
                {
                    oldCon.Notification( Godot.Control.NotificationMouseExit );
                }
            }

            {
                // GetOrCreateValue throws on a null key, so the lookup must return a control.
                // MenusScene's lookup returns at least the active menu root.
                var newHolder = hovers.GetOrCreateValue( cursor.CurrentlyOver );
                if ( newHolder.Value++ == 0 )
                    cursor.CurrentlyOver.Notification( Godot.Control.NotificationMouseEnter );
            }
        }

        /// <summary>
        /// Looks for a ScrollContainer at the hovered control, then its parent, then its
        /// grandparent, and uses the nearest one. It shifts that container by the scroll amount
        /// truncated to whole pixels.
        /// </summary>
        public void Scroll( VirtualCursor cursor, Vector2 scrollAmt, Func< Vector2, Godot.Control > FindControlUnder )
        {
            if ( cursor.CurrentlyOver is ScrollContainer scroller )
            {
                scroller.ScrollHorizontal += ( int )scrollAmt.x;
                scroller.ScrollVertical += ( int )scrollAmt.y;
                return;
            }

            if ( ( cursor.CurrentlyOver?.GetParent() as ScrollContainer ) is ScrollContainer scroller2 )
            {
                scroller2.ScrollHorizontal += ( int )scrollAmt.x;
                scroller2.ScrollVertical += ( int )scrollAmt.y;
                return;
            }

            if ( ( cursor.CurrentlyOver?.GetParent()?.GetParent() as ScrollContainer ) is ScrollContainer scroller3 )
            {
                scroller3.ScrollHorizontal += ( int )scrollAmt.x;
                scroller3.ScrollVertical += ( int )scrollAmt.y;
                return;
            }
        }

        /// <summary>
        /// A button gets its pressed signal emitted directly. Any other control receives a
        /// synthetic left-button press and then a release at the cursor position through _GuiInput.
        /// The same event object is reused, with Pressed flipped between the two calls.
        /// </summary>
        public void Click( VirtualCursor cursor )
        {
            if ( cursor.CurrentlyOver is BaseButton btn )
            {
                cursor.CurrentlyOver.EmitSignal( "pressed" );
            }
            else
            {
                InputEventMouseButton ev = new InputEventMouseButton
                {
                    GlobalPosition = cursor.GlobalPosition, ButtonIndex = ( int )ButtonList.Left, ButtonMask = ( int )ButtonList.MaskLeft, Pressed = true,
                };
                cursor.CurrentlyOver?._GuiInput( ev );
                ev.Pressed = false;
                cursor.CurrentlyOver?._GuiInput( ev );
            }
        }

        /// <summary>
        /// Keyed weakly by control, so a count disappears once its control is collected. Holder
        /// lets the int be changed in place.
        /// </summary>
        private readonly ConditionalWeakTable< Godot.Control, Holder< int > > hovers = new ConditionalWeakTable< Control, Holder< int > >();
    }
}

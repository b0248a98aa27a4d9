/*
 * Manages a stack of menus and slides between them. Menus are registered by id as packed scenes,
 * and the visible one is the child named ActiveMenu. Menus that are pushed out are kept detached
 * on a stack so PopActiveMenu can bring them back. A Tween created in _Ready animates each swap
 * over TransitionTime seconds, and pushes, pops and cursor input are ignored while it runs.
 * Virtual cursor events go to a HoverManager, which finds the control under a cursor by descending
 * the active menu.
 */
using Godot;
using SpaceGameBase;

using SpaceGameBase.Util; using System.Linq;
using System.Collections.Generic;

namespace PetKar.Scenes
{
	public class MenusScene : GameScene
	{
		private const string ActiveMenuName = "ActiveMenu";
		private const string OldActiveMenuName = "OldActiveMenu";
		private const float TransitionTime = 0.2f;

		private Dictionary< string, PackedScene > menuChoices = new Dictionary< string, PackedScene >();
		private Stack< Control > menus = new Stack< Control >();
		private Tween transitionTween = null;

        private HoverManager hovers = new HoverManager();

		/// <summary>
		/// Returns false before _Ready creates the tween. That lets the first AddActiveMenu
		/// through, for example one called from PrepareMenus before the scene is in the tree.
		/// </summary>
		public bool IsTransitioning()
		{
			return transitionTween?.IsActive() ?? false;
		}

		public void AddMenu( string id, PackedScene menu )
		{
			menuChoices.Add( id, menu );
		}

		public void AddActiveMenu( string id, Dictionary< string, object > args = null )
		{
			if ( IsTransitioning() )
				return;

			Log.Debug( "Pushing menu " + id );

			// The outgoing menu is renamed first so the new one can take the ActiveMenu name.
			// Otherwise Godot would give the new child a different unique name.
			var oldActive = GetNodeOrNull< Control >( ActiveMenuName );
			if ( oldActive != null )
				oldActive.Name = OldActiveMenuName;
			var newActive = menuChoices[ id ].Instance< Control >();
			newActive.Name = ActiveMenuName;
			( newActive as IPreparedMenu )?.Prepare( args );
			// Only a replacing menu starts one window height below and slides up. The first menu
			// appears in place with no tween, which matters because the tween doesn't exist before
			// _Ready.
			if ( oldActive != null )
				newActive.SetPosition( new Vector2( 0, OS.WindowSize.y ) );
			AddChild( newActive );
            // Unhooks the cursors from controls of the outgoing menu so their hover counts are
            // released.
            if ( IsInsideTree() )
                foreach ( var cur in GetTree().Root.GetNode< Game >( "Game" ).GetCursors() )
                {
                    hovers.Clear( cur );
                }

            if ( oldActive != null )
			{
				transitionTween.InterpolateProperty( oldActive, "rect_position:y", 0, -OS.WindowSize.y, TransitionTime, easeType: Tween.EaseType.InOut );
				transitionTween.InterpolateProperty( newActive, "rect_position:y", OS.WindowSize.y, 0, TransitionTime, easeType: Tween.EaseType.InOut );
				// After the slide, the old menu is pushed onto the stack and detached but not
				// freed, so it keeps its state for PopActiveMenu.
				transitionTween.InterpolateDeferredCallback( new LambdaWrapper( delegate
				{
					menus.Push( oldActive );
					RemoveChild( oldActive );
				} ), TransitionTime, nameof( LambdaWrapper.Invoke ) );
				transitionTween.Start();
			}
		}

		/// <summary>
		/// Reverse slide: the current menu moves down off screen and is freed, and the last stacked
		/// menu comes in from above. At least one menu must have been pushed, because Pop on an
		/// empty stack throws.
		/// </summary>
		public void PopActiveMenu()
		{
			if ( IsTransitioning() )
				return;

			Log.Debug( "Popping menu" );

			var oldActive = GetNode< Control >( ActiveMenuName );
			oldActive.Name = OldActiveMenuName;
			var newActive = menus.Pop();
			newActive.Name = ActiveMenuName;
			AddChild( newActive );
            foreach ( var cur in GetTree().Root.GetNode< Game >( "Game" ).GetCursors() )
            {
                hovers.Clear( cur );
            }


            transitionTween.InterpolateProperty( oldActive, "rect_position:y", 0, OS.WindowSize.y, TransitionTime, easeType: Tween.EaseType.InOut );
			transitionTween.InterpolateProperty( newActive, "rect_position:y", -OS.WindowSize.y, 0, TransitionTime, easeType: Tween.EaseType.InOut );
			transitionTween.InterpolateDeferredCallback( new LambdaWrapper( delegate
			{
				RemoveChild( oldActive );
				oldActive.QueueFree();
			} ), TransitionTime, nameof( LambdaWrapper.Invoke ) );
			transitionTween.Start();
		}

		public void PrepareMenus()
		{
			PetKar.Events.SceneEvents.PrepareMenus.Invoke( this );
		}

		public override void _Ready()
		{
			transitionTween = new Tween{ Name = "TransitionTween" };
			AddChild( transitionTween );
		}

		public override void HandleVirtualMovement( VirtualCursor cursor, Vector2 oldPos )
		{
			if ( !IsInsideTree() || IsTransitioning() )
				return;

            // Hover follows the cursor only within the active menu.
            hovers.Movement( cursor, ( v ) => FindControlUnder( GetNode< Control >( ActiveMenuName ), v ) );
		}

		public override void HandleVirtualScroll( VirtualCursor cursor, Vector2 scrollAmt )
		{
			if ( !IsInsideTree() || IsTransitioning() )
				return;
            hovers.Scroll( cursor, scrollAmt, ( v ) => FindControlUnder( GetNode< Control >( ActiveMenuName ), v ) );
		}

		public override void HandleVirtualClick( VirtualCursor cursor )
		{
            if(!IsInsideTree() || IsTransitioning()) return;
            hovers.Click(cursor);

		}

		/// <summary>
		/// Descends depth-first. At each level it enters the first visible child whose global rect
		/// contains the point, and returns the deepest such control. If no child contains the point
		/// it returns check itself. Where children overlap, the earlier child wins.
		/// </summary>
		private static Control FindControlUnder( Control check, Vector2 globalPos )
		{
			foreach ( var child in check.GetChildren() )
			{
				if ( child is Control childControl && childControl.Visible )
				{
					if ( childControl.GetGlobalRect().HasPoint( globalPos ) )
					{
						return FindControlUnder( childControl, globalPos );
					}
				}
			}

			return check;
		}
	}
}

/*
 * Builds a match from a stage id and per-player configs. It loads the stage, picks spawn
 * transforms and places each player, on a vehicle if one is configured. Each player also gets its
 * own viewport container with a controller, laid out for split screen. The creator sets the public
 * fields before the scene enters the tree, and _Ready reads them once. Entering the tree hides the
 * game's virtual cursors.
 */
using System;
using System.Collections.Generic;
using Godot;
using Godot.Collections;
using PetKar.CoreModule;
using PetKar.Entities;
using SpaceGameBase.Util;

using System.Linq;

namespace PetKar.Scenes
{
	/// <summary>
	/// Ids of one player's character and vehicle. A default Vehicle id means the player spawns
	/// without one.
	/// </summary>
	public class PlayConfig
	{
		public ContextualId Character { get; set; }
		public ContextualId Vehicle { get; set; }
	}

	public class PlayScene : GameScene
	{
		public ContextualId StageId = new ContextualId( ModuleConstants.Id, "TestStage2" );
		/// <summary>
		/// One slot per player; PreloadNextSceneLoadStage replaces it with an array sized from the
		/// command line.
		/// </summary>
		public PlayConfig[] playerConfig = new PlayConfig[ 1 ];
		public GameScene ReturnToScene;

		public Stage Stage;
		private readonly PackedScene PlayerViewportContainer_Scene = GD.Load< PackedScene >( "res://PlayerViewportContainer.tscn" );

		public override void _Ready()
		{
			if ( Engine.EditorHint )
				return;

			// Player 0 defaults to a random cat. Next(CatCount) gives 0 to CatCount-1, plus one,
			// formatted as two digits, so a draw of 0 gives Cat01.
			if ( playerConfig[ 0 ] == null )
				playerConfig[ 0 ] = new PlayConfig 
				{ 
					Character = new ContextualId( ModuleConstants.Id, "Cat" + ( new Random().Next( ModuleConstants.CatCount ) + 1 ).ToString( "00" ) ), 
				};

			Stage = GD.Load< PackedScene >( PetKar.Stage.Registry.Get( StageId ).ScenePath ).Instance< Stage >();
			AddChild( Stage );

			// Spawn transforms come from the children of the stage's SpawnPoints node, each read
			// as a Spatial. Without that node, players line up along x at height 3, one unit
			// apart.
			var spawnPoints = new List< Transform >();
			var spawnPointCon = Stage.GetNodeOrNull( "SpawnPoints" );
			if ( spawnPointCon != null )
			{
				foreach ( var point in spawnPointCon.GetChildren() )
				{
					spawnPoints.Add( ( point as Spatial ).GlobalTransform );
				}
			}
			else
			{
				for ( int i = 0; i < playerConfig.Length; ++i )
				{
					var t = Transform.Identity;
					t.origin = new Vector3( i, 3, 0 );
					spawnPoints.Add( t );
				}
			}

			var rand = new Random();
			for ( int i = 0; i < playerConfig.Length; ++i )
			{
				// Each player takes a random remaining spawn point, which is then removed so no
				// two players share it. There must be at least as many points as players.
				int posIndex = rand.Next( spawnPoints.Count );
				var pos = spawnPoints[ posIndex ];
				spawnPoints.RemoveAt( posIndex );

				Vehicle vehicle = null;
				if ( playerConfig[ i ].Vehicle != default( ContextualId ) )
				{
					vehicle = GD.Load< PackedScene >( Vehicle.Registry.Get( playerConfig[ i ].Vehicle ).ScenePath ).Instance< Vehicle >();
					Stage.AddChild( vehicle );
					vehicle.Transform = pos;
				}

				var scene = GD.Load< PackedScene >( Player.Registry.Get( playerConfig[ i ].Character ).ScenePath );
				var player = scene.Instance< Player >();
				player.PlayerIndex = i;
				Stage.AddChild( player );
				// With a vehicle, the player becomes its rider instead of being placed at the
				// spawn transform.
				if ( vehicle != null )
					vehicle.Rider = player;
				else
					player.Transform = pos;

				var view = PlayerViewportContainer_Scene.Instance< ViewportContainer >();
				AddChild( view );
				view.GetNode< PlayerController >( "PlayerController" ).ActivePlayer = player;
				ConfigureForSplitScreen( view, i, playerConfig.Length );
			}
		}

		/// <summary>
		/// Sets anchors as fractions of the parent. Two players split the screen top and bottom.
		/// With three, player 0 takes the top half and the others split the bottom. Four players
		/// get quadrants in reading order. Counts above four leave the anchors unset.
		/// </summary>
		private void ConfigureForSplitScreen( ViewportContainer viewport, int num, int max )
		{
			viewport.Stretch = true;
			viewport.StretchShrink = 1;

			if ( max == 1 )
			{
				viewport.AnchorLeft = 0;
				viewport.AnchorRight = 1;
				viewport.AnchorTop = 0;
				viewport.AnchorBottom = 1;
			}
			else if ( max == 2 )
			{
				switch ( num )
				{
				case 0:
					viewport.AnchorLeft = 0;
					viewport.AnchorRight = 1;
					viewport.AnchorTop = 0;
					viewport.AnchorBottom = 0.5f;
					break;
				case 1:
					viewport.AnchorLeft = 0;
					viewport.AnchorRight = 1;
					viewport.AnchorTop = 0.5f;
					viewport.AnchorBottom = 1;
					break;
				}
			}
			else if ( max == 3 )
			{
				switch ( num )
				{
				case 0:
					viewport.AnchorLeft = 0;
					viewport.AnchorRight = 1;
					viewport.AnchorTop = 0;
					viewport.AnchorBottom = 0.5f;
					break;
				case 1:
					viewport.AnchorLeft = 0;
					viewport.AnchorRight = 0.5f;
					viewport.AnchorTop = 0.5f;
					viewport.AnchorBottom = 1;
					break;
				case 2:
					viewport.AnchorLeft = 0.5f;
					viewport.AnchorRight = 1;
					viewport.AnchorTop = 0.5f;
					viewport.AnchorBottom = 1;
					break;
				}
			}
			else if ( max == 4 )
			{
				switch ( num )
				{
				case 0:
					viewport.AnchorLeft = 0;
					viewport.AnchorRight = 0.5f;
					viewport.AnchorTop = 0;
					viewport.AnchorBottom = 0.5f;
					break;
				case 1:
					viewport.AnchorLeft = 0.5f;
					viewport.AnchorRight = 1;
					viewport.AnchorTop = 0;
					viewport.AnchorBottom = 0.5f;
					break;
				case 2:
					viewport.AnchorLeft = 0;
					viewport.AnchorRight = 0.5f;
					viewport.AnchorTop = 0.5f;
					viewport.AnchorBottom = 1;
					break;
				case 3:
					viewport.AnchorLeft = 0.5f;
					viewport.AnchorRight = 1;
					viewport.AnchorTop = 0.5f;
					viewport.AnchorBottom = 1;
					break;
				}
			}
		}

		public override void _EnterTree()
		{
			base._EnterTree(); 
			// The menu cursors are hidden as soon as the play scene enters the tree.
			GetTree().Root.GetNode< Game >( "Game" ).HideCursors();
		}
	}
}

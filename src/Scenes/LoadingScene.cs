/*
 * Runs startup work on a background thread and then swaps itself for the scene that work prepared.
 * Queued LoadStage objects run in order. A final stage then builds either the menus or a play
 * scene from the command-line arguments and stores it in nextScene. Each frame _Process checks the
 * thread, and once it has stopped it defers GoToNextScene, which puts nextScene under the root and
 * frees the loading scene.
 */
using Godot;
using System;
using System.Threading;
using System.Collections.Concurrent;
using SpaceGameBase;

using SpaceGameBase.Util; using System.Linq;

namespace PetKar.Scenes
{
	/// <summary>
	/// One unit of loading work. DoLoading fills in loadingScene just before Load runs on the
	/// loading thread.
	/// </summary>
	public abstract class LoadStage
	{
		public abstract string Text { get; }

		protected internal LoadingScene loadingScene;

		public abstract void Load();

		protected void SetLoadingSubtext( string str )
		{
			loadingScene.SetLoadingStatus( Text, str );
		}
	}

	class InitModulesLoadStage : LoadStage
	{
		public override string Text => "Loading modules...";

		public override void Load()
		{
			// Registers the core module with the Game node's module manager and then asks the
			// manager to initialize.
			var mm = loadingScene.GetTree().Root.GetNode< Game >( "Game" ).moduleManager;
			mm.modules.Add( new CoreModule.Module
			{
				ModuleManager = mm,
				Manifest = new SpaceGameBase.Manifest
				{
					Id = CoreModule.ModuleConstants.Id,
					Name = "PetKAR",
					Description = "A KAR-like game. (core module)",
					Author = "fenberex",
					Version = "0.1.0",
				},
			} );
			mm.Initialize();
		}
	}

	class PreloadNextSceneLoadStage : LoadStage
	{
		public override string Text => "Loading next scene";

		public override void Load()
		{
			var args = OS.GetCmdlineArgs();
			foreach ( var a in args )
				Log.Debug( "Argument: " + a );

			bool play = false;
			int numPlayers = 1;
			// This first pass only decides the mode and the player count. An argument
			// --playerN=... with a one-digit N raises the count to at least N+1; for example,
			// --player2=X gives 3 players.
			foreach ( var arg in args )
			{
				int StrPlayerLength = "--player".Length;
				if ( arg.StartsWith( "--stage=" ) )
				{
					play = true;
				}
				else if ( arg.StartsWith( "--player" ) && arg[ StrPlayerLength + 1 ] == '=' )
				{
					numPlayers = Math.Max( numPlayers, int.Parse( arg.Substring( StrPlayerLength, 1 ) ) + 1 );
				}
			}

			if ( !play )
			{
				var scene = GD.Load< PackedScene >( "res://Scenes/MenusScene.tscn" ).Instance< MenusScene >();
				scene.PrepareMenus();
				loadingScene.nextScene = scene;
			}
			else
			{
				var scene = GD.Load< PackedScene >( "res://Scenes/PlayScene.tscn" ).Instance< PlayScene >();

				// Slots with no matching --player argument stay null, and PlayScene's _Ready fills
				// only slot 0 with a default.
				scene.playerConfig = new PlayConfig[ numPlayers ];
				foreach ( var arg in args )
				{
					int StrPlayerLength = "--player".Length;
					if ( arg.StartsWith( "--stage=" ) )
						scene.StageId = new ContextualId( arg.Substring( ( "--stage=" ).Length ) );
					else if ( arg.StartsWith( "--player" ) && arg[ StrPlayerLength + 1 ] == '=' )
					{
						int index = int.Parse( arg.Substring( StrPlayerLength, 1 ) );
						if ( scene.playerConfig[ index ] == null )
							scene.playerConfig[ index ] = new PlayConfig();
						// The character id is everything after the first '='.
						scene.playerConfig[ index ].Character = new ContextualId( arg.Substring( arg.IndexOf( '=' ) + 1 ) );
					}
				}

				loadingScene.nextScene = scene;
			}
		}
	}

	public class LoadingScene : GameScene
	{
		private int loadedSoFar = 0;
		/// <summary>
		/// Stages are enqueued in _Ready on the main thread and dequeued on the loading thread.
		/// </summary>
		private ConcurrentQueue< LoadStage > LoadStages { get; } = new ConcurrentQueue< LoadStage >();
		private Thread loadThread;

		private LoadStage finalLoadStage;
		internal Node nextScene;
		
		public override void _Ready()
		{
			LoadStages.Enqueue( new InitModulesLoadStage() );
			finalLoadStage = new PreloadNextSceneLoadStage();

			loadThread = new Thread( DoLoading );
			loadThread.Start();
		}

		public override void _Process( float delta )
		{
			// The scene switch is deferred rather than done inside processing.
			if ( loadThread.ThreadState == ThreadState.Stopped )
			{
				CallDeferred( nameof( GoToNextScene ) );
			}
		}

		public void SetLoadingStatus( string text, string subtext = "" )
		{
			Log.Info( "Loading: " + text + " - " + subtext );
		}

		/// <summary>
		/// Empties the queue and then runs the final stage, so nextScene is set before the thread
		/// stops.
		/// </summary>
		private void DoLoading()
		{
			while ( true )
			{
				LoadStage stage;
				if ( !LoadStages.TryDequeue( out stage ) )
					break;

				stage.loadingScene = this;
				stage.Load();
				++loadedSoFar;
			}

			finalLoadStage.loadingScene = this;
			finalLoadStage.Load();
		}
		
		/// <summary>
		/// Removes this scene from the root before adding the next one. It then makes the new scene
		/// CurrentScene, which VirtualCursor reads to deliver its events, and frees this node.
		/// </summary>
		private void GoToNextScene()
		{
			var tree = GetTree();

			var root = tree.Root;
			root.RemoveChild( this );
			root.AddChild( nextScene );
			tree.CurrentScene = nextScene;

			QueueFree();
		}
	}
}

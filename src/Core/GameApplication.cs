/*
 * Builds and holds the one shared application object that owns every game subsystem, and announces
 * it to listeners once it is registered. The constructor creates the subsystems in dependency
 * order. It then registers named manifest loaders that fill the shared Manifest, and named map
 * loaders that fill the GameInstance state. Initialize must be called with a constructed instance
 * before Instance returns anything but null. After that, the host calls Update each frame, and it
 * advances the services in a fixed order.
 */
using System;
using System.Linq;
using GalsaNia.BW.Game.Core.AI;
using GalsaNia.BW.Game.Core.Achievements;
using GalsaNia.BW.Game.Core.Chat;
using GalsaNia.BW.Game.Core.Community;
using GalsaNia.BW.Game.Core.Components;
using GalsaNia.BW.Game.Core.Dialogs;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Gamestate;
using GalsaNia.BW.Game.Core.Grounds;
using GalsaNia.BW.Game.Core.Help;
using GalsaNia.BW.Game.Core.HexMap;
using GalsaNia.BW.Game.Core.I18n;
using GalsaNia.BW.Game.Core.Input;
using GalsaNia.BW.Game.Core.League;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Core.Multiplayer;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.News;
using GalsaNia.BW.Game.Core.Notifications;
using GalsaNia.BW.Game.Core.Profiles;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Upgrades;
using GalsaNia.BW.Game.Core.Units.Weapons;
using GalsaNia.BW.Game.Core.WebServices;
using GalsaNia.BW.Game.SteamAPI;

namespace GalsaNia.BW.Game.Core;

public class GameApplication
{
    /// <summary>
    /// Stays null until the first Initialize call, so Instance and RegisterEditor see null before
    /// then.
    /// </summary>
    private static GameApplication instance = null;

    /// <summary>
    /// Backing delegate for OnGameInitialized; it is invoked only inside Initialize, on the call
    /// that first sets the instance.
    /// </summary>
    private static GameInitializedEvent? onGameInitialized;

    public enum ApplicationMode
    {
        Debug,
        Release
    }

    public readonly Config Config;

    public readonly ManifestData Manifest;

    public delegate void GameInitializedEvent(GameApplication instance);

    /// <summary>
    /// The first call wins: Initialize(a) followed by Initialize(b) returns a both times and
    /// ignores b. Handlers fire only on that first call, so a handler added afterwards is never
    /// invoked.
    /// </summary>
    public static GameApplication Initialize(GameApplication newInstance)
    {
        if (instance == null)
        {
            instance = newInstance;
            // Handlers run after the field is assigned, so a handler that reads Instance already
            // sees the new object.
            onGameInitialized?.Invoke(instance);
        }

        return instance;
    }

    public static GameApplication Instance => instance;

    /// <summary>
    /// Does nothing before Initialize, so an editor registered that early is dropped. It assigns
    /// only when the editor differs from the current one.
    /// </summary>
    public static void RegisterEditor(IUnityEditor editor)
    {
        if (instance != null && instance.Editor.UnityEditor != editor)
        {
            instance.Editor.UnityEditor = editor;
        }
    }

    public static event GameInitializedEvent OnGameInitialized
    {
        add
        {
            var initialized = onGameInitialized;
            GameInitializedEvent compareEvent;

            // Lock-free add: it combines the handler with the value last read and stores the
            // result only if the field still holds that value. If another thread changed the field
            // in between, it retries with the newer value, so concurrent adds do not drop each
            // other's handlers.
            do
            {
                compareEvent = initialized;
                var newEvent = (GameInitializedEvent?)Delegate.Combine(compareEvent, value);
                initialized = System.Threading.Interlocked.CompareExchange(ref onGameInitialized, newEvent, compareEvent);
            } while (initialized != compareEvent);
        }
        remove
        {
            var disposed = onGameInitialized;
            GameInitializedEvent compareEvent;

            // Same compare-and-swap retry as the add accessor, applied to removal.
            do
            {
                compareEvent = disposed;
                var newEvent = (GameInitializedEvent?)Delegate.Remove(compareEvent, value);
                disposed = System.Threading.Interlocked.CompareExchange(ref onGameInitialized, newEvent, compareEvent);
            } while (disposed != compareEvent);
        }
    }

    public GameInstance Game { get; private set; }

    public SaveGameManager SaveGameManager { get; private set; }

    public ReplayManager ReplayManager { get; private set; }

    public SettingsManager Settings { get; private set; }

    public InputManager Input { get; private set; }

    public ResourceManager Resources { get; private set; }

    public Editor Editor { get; private set; }

    public NetworkManager Network { get; private set; }

    public CommunityManager Community { get; private set; }

    public ComponentRegistry Components { get; private set; }

    public NewsFeedService News { get; private set; }

    public NotificationManager Notification { get; private set; }

    public Translator I18n { get; private set; }

    public RemoteServices Web { get; private set; }

    public SteamManager SteamManager { get; private set; }

    public MultiplayerGameManager Multiplayer { get; private set; }

    public ChatConnection Chat { get; private set; }

    public MapRepository MapRepository { get; private set; }

    public CampaignManager CampaignManager { get; private set; }

    public InventoryManager InventoryManager { get; private set; }

    public HighScoreManager HighScoreManager { get; private set; }

    public HelpManager HelpManager { get; private set; }

    public static string Version { get; set; }

    public ProfileManager Profiles { get; private set; }

    public AchievementManager Achievements { get; private set; }

    public LeagueManager League { get; private set; }

    public IApplicationStateHandler StateHandler { get; set; }

    public ApplicationMode Mode { get; set; }

    public MapTranslationManager MapTranslationManager { get; private set; }

    public GameApplication()
    {
        Config = new Config();
        Manifest = new ManifestData();
        Components = new ComponentRegistry();

        Settings = new SettingsManager(Config);
        Game = new GameInstance(Manifest);
        // Input takes the processor, order dispatcher and map from Game, so Game must be built
        // first.
        Input = new InputManager(Game.Processor, Game.OrderDispatcher, new DefaultInputMode(Game.Map));
        Resources = new ResourceManager();
        SaveGameManager = new SaveGameManager(Resources, Game);
        // This manager and later ones receive this while the constructor is still running, so
        // properties assigned below them are still null at that moment.
        ReplayManager = new ReplayManager(this);
        Editor = new Editor();
        Network = new NetworkManager(Game.OrderDispatcher);
        I18n = new Translator(Resources, Settings);
        Web = new RemoteServices();
        SteamManager = new SteamManager();
        News = new NewsFeedService(this);
        Notification = new NotificationManager(this);
        League = new LeagueManager(this);
        Community = new CommunityManager(this);
        Multiplayer = new MultiplayerGameManager(this);
        Chat = new ChatConnection(this);
        // Uses Web.MapService, so Web must already exist.
        MapRepository = new MapRepository(Resources, Web.MapService);
        CampaignManager = new CampaignManager(this);
        InventoryManager = new InventoryManager(this);
        HighScoreManager = new HighScoreManager(this);
        HelpManager = new HelpManager(Resources, I18n, Game);
        Profiles = new ProfileManager(Resources);
        Achievements = new AchievementManager(this);
        MapTranslationManager = new MapTranslationManager();

        // Both objects become translation sources for I18n, beside its own resources.
        I18n.RegisterTranslationProvider(MapTranslationManager);
        I18n.RegisterTranslationProvider(MapRepository);

        // Each loader is keyed by a section name and writes into a Manifest collection; Game holds
        // the same Manifest, so loaded templates reach it.
        Resources.AddManifestLoader("hexset", new GroundLoader(Manifest.GroundDefs, Manifest.StreetDefs));
        Resources.AddManifestLoader("resolutionTable", new ResolutionTableLoader(Manifest.CombatTable));
        Resources.AddManifestLoader("units", new UnitTemplateLoader(Manifest.UnitTemplates));
        Resources.AddManifestLoader("mapobjects", new MapObjectTemplateLoader(Manifest.MapObjectTemplates));
        Resources.AddManifestLoader("upgrades", new UnitUpgradeTemplateLoader(Manifest.UnitUpgradeTemplates));

        // Map loaders are keyed by section name and fill Game's map, units, state and scripts;
        // Triggers, HelpManager and Abilities act as loaders themselves.
        Game.AddMapLoader("grounds", new GroundMapLoader(Game!.Map));
        Game.AddMapLoader("knowledge", new VisibilityMapLoader(Game!.Map));
        Game.AddMapLoader("units", new UnitLoader(Game!.Processor, Game!.Units));
        Game.AddMapLoader("mapobjects", new MapObjectLoader(Game!.Processor, Game!.MapObjects));
        Game.AddMapLoader("state", new GameStateLoader(Game!.Mission, Game!.Processor, Game!.OrderDispatcher, Game!.Random, Game!.Variables));
        Game.AddMapLoader("log", new GameLogLoader(Game!.GameLog));
        Game.AddMapLoader("dialogs", new DialogLoader(Game!.Dialogs.Repository));
        Game.AddMapLoader("triggers", Game!.Triggers);
        Game.AddMapLoader("ai", new AiLoader(Game!.Ai));
        Game.AddMapLoader("tutorial", HelpManager);
        Game.AddMapLoader("abilities", Game!.Abilities);
        Game.AddMapLoader("translation", MapTranslationManager.GetMapLoader());
    }

    /// <summary>
    /// Network, web, platform and multiplayer input are processed before the game step, so the step
    /// sees this frame's remote data.
    /// </summary>
    public void Update(float deltaTime)
    {
        Network.Update(deltaTime);
        Web.Update();
        SteamManager.Update();
        Multiplayer.Update(deltaTime);
        // The game simulation pauses while any component is still loading. Components.Update below
        // still runs, so loading can progress and end.
        if (Components.Loading.Count() == 0)
        {
            Game.Update(deltaTime);
        }

        Components.Update(deltaTime);
        Achievements.Update(deltaTime);
        MapRepository.Update();
    }

    public void LeaveGame()
    {
        // The local game is left first; an online session is left only when one is running.
        Game.Leave();
        if (Multiplayer.IsOnlineGameRunning)
        {
            Multiplayer.LeaveOnlineGame();
        }
    }
}

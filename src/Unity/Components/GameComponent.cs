/*
 * Base Unity component that attaches itself to the game application, registering at once in Awake
 * if the application exists or later through its initialization event, and offers priority
 * ordering plus overridable initialize, update and loading hooks.
 */
using System;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
    public class GameComponent : MonoBehaviour, IGameComponent, IComparable
    {
        public enum UpdatePriority
        {
            Early = 0,
            Default = 1,
            Late = 2,
            Never = 3
        }

        public UpdatePriority Priority = UpdatePriority.Default;

        private GameApplication _gameApp;

        public bool IsUpdateRequired
        {
            // Only the Never priority opts a component out of updates.
            get { return Priority != UpdatePriority.Never; }
        }

        /// <summary>
        /// Orders by the enum's numeric value, so Early (0) sorts before Late (2); a null argument
        /// sorts first, and any non-GameComponent throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (null == obj)
            {
                return 1;
            }
            GameComponent component = obj as GameComponent;
            if (null != component)
            {
                return Priority.CompareTo(component.Priority);
            }
            throw new ArgumentException("Object is not a GameComponent " + obj.GetType());
        }

        public void Awake()
        {
            if (GameApplication.Instance == null)
            {
                // Hook on the init event if the game hasn't been initialized
                GameApplication.OnGameInitialized += OnGameInitialized;
            }
            else
            {
                // When the application already exists, registration happens right away instead of
                // waiting on the event.
                OnGameInitialized(GameApplication.Instance);
            }
        }

        private void OnGameInitialized(GameApplication instance)
        {
            _gameApp = instance;
            _gameApp.Components.Register(this);
        }

        public GameApplication GameApp
        {
            get { return _gameApp; }
        }

        /// <summary>
        /// Reads through _gameApp, so using it before OnGameInitialized runs throws
        /// NullReferenceException.
        /// </summary>
        public GameInstance Game
        {
            get { return _gameApp.Game; }
        }

        /// <summary>
        /// Reports finished by default; subclasses override to delay readiness.
        /// </summary>
        public virtual bool IsLoadingComplete
        {
            get { return true; }
        }

        public static float HexEdge = 1.0f;

        public virtual bool InitializeComponent()
        {
            return true;
        }

        public virtual void DeinitializeComponent()
        {
        }

        public virtual void UpdateComponent(float deltaTime)
        {
        }

        public bool Initialized { get; set; }
    }
}

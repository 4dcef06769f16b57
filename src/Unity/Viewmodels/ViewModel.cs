/*
 * Base class for UI windows. Each window is registered with the window manager by name and shown
 * or hidden by activating its child objects. Clicks from UIElements are routed by element name to
 * handlers set with SetClickHandler. A fresh Escape press on a visible window calls its close
 * delegate. Text goes through GameApp.I18n, and optional settings come from a two-column
 * name/value array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Unity.Components;

namespace GalsaNia.BW.Game.Unity.Viewmodels
{
    public class ViewModel : GameComponent
    {
        private bool _visible;
        private IWidgetFactory _factory;

        protected WindowManagerComponent _windowManagerComponent;
        protected SoundManagerComponent _soundManagerComponent;

        /// <summary>
        /// Keyed by the GameObject name of the clicked UIElement, so elements with the same name
        /// share a handler.
        /// </summary>
        private Dictionary<string,UIElementClickHandler> _clickHandlers;
        public Dictionary<object, string> _localizationKeyMap;
        private string _name;
        /// <summary>
        /// Escape state from the previous update, used to react only to a new press.
        /// </summary>
        protected bool escPressed;
        protected OnClose onCloseDelegate;
        /// <summary>
        /// Rows of [name, value]. Null is read as an empty 0×2 array.
        /// </summary>
        private string[,] _parameters;

        /// <summary>
        /// Looked up on first access, which also assigns it the translator. If no factory is
        /// registered, that first access will throw.
        /// </summary>
        public IWidgetFactory Factory
        {
            get
            {
                if (_factory == null)
                {
                    _factory = GameApp.Components.Find<IWidgetFactory>();
                    _factory.Translator = GameApp.I18n;
                }
                return _factory;
            }
        }

        public bool IsVisible
        {
            get { return _visible; }
        }

        public string[,] Parameters
        {
            get 
            {
                if (_parameters == null)
                {
                    _parameters = new string[0, 2];
                }
                return _parameters; 
            }

            set { _parameters = value; }
        }

        public ViewModel(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Fails unless a WindowManagerComponent is found. The sound manager may be missing.
        /// </summary>
        public override bool InitializeComponent()
        {
            if (!base.InitializeComponent())
                return false;
            _windowManagerComponent = GameApp.Components.Find<WindowManagerComponent>();
            _soundManagerComponent = GameApp.Components.Find<SoundManagerComponent>();
            return _windowManagerComponent != null;
        }

        public override void DeinitializeComponent()
        {
            base.DeinitializeComponent();
            _windowManagerComponent = null;
            _soundManagerComponent = null;
        }

        /// <summary>
        /// Calls the close delegate only when Escape is down this frame but was not recorded as
        /// down last time, the window is visible, and a delegate is set.
        /// </summary>
        public override void UpdateComponent(float deltaTime)
        {
            base.UpdateComponent(deltaTime);
            bool esc = Input.GetKeyDown(KeyCode.Escape);
            if (IsVisible && esc && esc != escPressed && onCloseDelegate != null)
            {
                Debug.Log(this + ", " + onCloseDelegate);
                onCloseDelegate();
            }
            escPressed = esc;
        }

        protected delegate void UIElementClickHandler();
        protected delegate void OnClose();


        public void RegisterViewmodel(WindowManagerComponent windowManager)
        {
            _windowManagerComponent = windowManager;
            _windowManagerComponent.RegisterViewmodel(this, _name);
        }

        public void Deregister(WindowManagerComponent windowManagerComponent)
        {
            _windowManagerComponent = null;
        }

        public GameObject FindGameObject(string name)
        {
            return FindGameObjectIn(name, this.gameObject.transform);
        }

        /// <summary>
        /// Depth-first search of descendants (not the root itself). Each child's name is checked
        /// before its subtree, and the first match is returned, or null if none.
        /// </summary>
        public GameObject FindGameObjectIn(string name, Transform transform)
        {
            GameObject result = null;
            foreach (Transform child in transform)
            {
                if (child.name == name)
                {
                    result = child.gameObject;
                    break;
                }

                result = FindGameObjectIn(name, child);
                if (result)
                {
                    break;
                }
            }

            return result;
        }

        protected T FindUIElementIn<T>(string name, Transform transform) where T : UnityEngine.Component
        {
            var result = FindGameObjectIn(name, transform);
            if (result != null)
                return result.GetComponent<T>();
            return null;
        }

        protected T GetUIElement<T>(string name) where T : UnityEngine.Component
        {
            var result = FindGameObject(name);
            if (result != null)
                return result.GetComponent<T>();
            return null;
        }

        public void Toggle()
        {
            if (_visible)
                Hide();
            else
                Show();
        }

        /// <summary>
        /// escPressed is seeded with the current Escape state so the press that opened the window
        /// does not close it in the same frame.
        /// </summary>
        public void Show()
        {
            escPressed = Input.GetKeyDown(KeyCode.Escape);
            _visible = true;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(_visible);
            }
            OnShow();
        }

        public void Hide()
        {
            _visible = false;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(_visible);
            }
            OnHide();
        }

        public virtual void UpdateTranslation()
        {

        }

        protected virtual void OnShow()
        {

        }

        protected virtual void OnHide()
        {

        }

        /// <summary>
        /// Clicks with no handler for the element's name are ignored.
        /// </summary>
        public virtual void OnClick(UIElement uIElement)
        {
            if (_clickHandlers == null)
                return;
            if (!_clickHandlers.ContainsKey(uIElement.name))
                return;
            _clickHandlers[uIElement.name]();
        }

        /// <summary>
        /// Setting a name again replaces its previous handler.
        /// </summary>
        protected void SetClickHandler(string name, UIElementClickHandler handler)
        {
            if (_clickHandlers == null)
            {
                _clickHandlers = new Dictionary<string, UIElementClickHandler>();
            }
            _clickHandlers[name] = handler;
        }

        public string translate(string key, KeyValuePair<string,string>[] tokens)
        {
            var res = GameApp.I18n.Translate(key, tokens);
            return res;
        }

        /// <summary>
        /// Turns the two-character sequence backslash-n in translated text into a real newline. The
        /// token overload does not.
        /// </summary>
        public string translate(string key)
        {
            var res = GameApp.I18n.Translate(key).Replace("\\n", "\n");
            return res;
        }

        public string translate(string key, string standard)
        {
            var res = GameApp.I18n.Translate(key, standard).Replace("\\n", "\n");
            return res;
        }

        public virtual void OnTooltip(UIElement uIElement, bool show)
        {
            
        }

        public string Name()
        {
            return _name;
        }

        /// <summary>
        /// Linear search that returns the first matching row's value, or the default when no row
        /// matches.
        /// </summary>
        protected string GetParameter(string parameter, string standard= null)
        {
            for (int i = 0; i < Parameters.GetLength(0); i++)
            {
                if (Parameters[i, 0] == parameter)
                {
                    return Parameters[i, 1];
                }
            }
            return standard;
        }

        protected bool HasParameter(string parameter)
        {
            for (int i = 0; i < Parameters.GetLength(0); i++)
            {
                if (Parameters[i,0] == parameter)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

/*
 * Tracks which registered view model is shown as the current window, keeps earlier windows on a
 * stack for Back, and allows one popup dialog at a time. View models listed in Windows register
 * themselves by name during InitializeComponent, so windows and dialogs can then be opened by name
 * through GetViewModel. Every ShowWindow overload ends in the five-argument ViewModel overload,
 * which hides the current window, optionally pushes it, then sets parameters and shows the new
 * one. A window named in the state handler's startup info can also be opened at startup, and that
 * info is cleared once initialization reaches its end.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Unity.Viewmodels;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{		
	[AddComponentMenu("GalsaNia/Battleworlds/Game Components/Window Manager")]
	public class WindowManagerComponent : GameComponent
	{
		/// <summary>
		/// A delegate that gets invoked after transition on wnd manager was made 
		/// </summary>
		public delegate void OnFinishDelegate();

		/// <summary>
		/// List of viewmodels.
		/// </summary>
		public ViewModel[] Windows;

		/// <summary>
		/// The start window.
		/// </summary>
		public ViewModel StartWindow;

		/// <summary>
		/// Maps names to view models. A second registration under the same name replaces the first.
		/// </summary>
		private Dictionary<string, ViewModel> _registeredViewmodels;
		/// <summary>
		/// Holds windows hidden with a push, most recent on top; Back pops from here.
		/// </summary>
		protected Stack<ViewModel> _windowStack;
		protected ViewModel _currentWindow;
		/// <summary>
		/// Only one dialog is tracked, and ShowDialog ignores requests while this is set.
		/// </summary>
		protected PopupViewModel _currentDialog;

		public WindowManagerComponent()
		{
			_registeredViewmodels = new Dictionary<string, ViewModel>();
			_windowStack = new Stack<ViewModel>();
		}

	    /// <summary>
	    /// Initializes the component.
	    /// </summary>
	    public override bool InitializeComponent()
	    {
	        base.InitializeComponent();
			
			// we initialize and register viewmodels here. 
			// other components can then register themselves to these viewmodels.
			foreach (var vm in Windows)
				vm.RegisterViewmodel(this);

	        _currentWindow = StartWindow;

			if(StartWindow != null)
			{
				// wait for all other viewmodels to be initialized
				if( StartWindow.IsLoadingComplete )
					StartWindow.Show();
				else
					return false;
			}

			// show the 'start window' passed in from previous game context.
			var ssi = GameApp.StateHandler.StartupInfo;
			if (ssi != null 
				&& !string.IsNullOrEmpty(ssi.StartWindowName) 
				&& _registeredViewmodels.ContainsKey(ssi.StartWindowName)
				&& GetViewModel<ViewModel>(ssi.StartWindowName) != null)
			{
				if(!string.IsNullOrEmpty(ssi.StartWindowParams))
				    ShowWindow(ssi.StartWindowName, ssi.StartWindowParams, false);
				else
					ShowWindow(ssi.StartWindowName, false);
			}
			GameApp.StateHandler.StartupInfo = null;
			
	        return true;
	    }

	    /// <summary>
	    /// Deinitializes the component.
	    /// </summary>
	    public override void DeinitializeComponent ()
	    {
	        base.DeinitializeComponent ();


			// Each registered view model is told to drop its link to this manager before the map
			// is emptied, so names must register again on the next initialization.
			foreach (var vm in _registeredViewmodels.Values)
				vm.Deregister(this);

			_registeredViewmodels.Clear();
	    }

		public void RegisterViewmodel(ViewModel vm, string name)
		{
			_registeredViewmodels[name] = vm;
		}

		public T GetViewModel<T>(string name) where T:ViewModel
		{
			// An unknown name throws KeyNotFoundException. A name registered with a view model
			// that is not a T returns null instead.
			if(_registeredViewmodels.ContainsKey(name))
				return _registeredViewmodels[name] as T;
			
			throw new KeyNotFoundException("No Popup for " + name + " registered");
		}

		public void HideCurrentWindow()
		{
			HideCurrentWindow(null);
		}

		/// <summary>
		/// Does nothing, and skips onFinish, when no window is shown.
		/// </summary>
		public virtual void HideCurrentWindow(OnFinishDelegate onFinish)
		{
			if(_currentWindow != null)
			{
				_currentWindow.Hide();

				// add the window to the stack. then the window can be brought forward with Back()
				_windowStack.Push(_currentWindow);
				// Cleared so IsWindowOpen reports false until another window is shown.
				_currentWindow = null;
				if(onFinish != null) onFinish();
			}
		}
		
		public void ShowWindow(ViewModel window, bool isModal)
		{
			// Pushes the current window onto the stack by default.
			ShowWindow(window, (string[,])null, true, null, isModal);
		}
		
		public void ShowWindow(ViewModel window, bool pushCurrent, bool isModal)
		{
			ShowWindow(window, null, pushCurrent, null, isModal);
		}
		
		public void ShowWindow(ViewModel window, bool pushCurrent, OnFinishDelegate onFinish, bool isModal)
		{
			ShowWindow(window, null, pushCurrent, onFinish, isModal);
		}

		public virtual void ShowWindow(ViewModel window, string[,] parameters, bool pushCurrent, OnFinishDelegate onFinish, bool isModal)
		{
			if(_currentWindow != null) 
			{
				_currentWindow.Hide();
				// When pushCurrent is false, the hidden window is dropped and Back cannot return
				// to it.
				if(pushCurrent)
					_windowStack.Push(_currentWindow);
			}

			_currentWindow = window;
			// Parameters are replaced on every show, so a window reopened through Back receives
			// null.
			_currentWindow.Parameters = parameters;
			_currentWindow.Show();
			
			if(onFinish != null) onFinish();
		}

		public void ShowWindow(string window, bool isModal)
		{
			// Passes an empty 0 by 0 table rather than null.
			ShowWindow(window, new string[0,0], isModal);
		}
		
		public void ShowWindow(string window, string parameters, bool isModal)
		{
			var windowParameters = parseParameters(parameters);
			ShowWindow(window, windowParameters, isModal);
		}

		static string[,] parseParameters(string parameters)
		{
			// For "a=1,b=2" this builds rows {a,1} and {b,2}. A piece without exactly one '='
			// keeps its row with both cells null, so the row count always equals the number of
			// comma-separated pieces.
			string[] pairs = parameters.Split(',');
			string[,] pDict = new string[pairs.Length, 2];
			for (int i = 0; i < pairs.Length; i++)
			{
				string[] pair  = pairs[i].Split('=');
				if (pair.Length != 2) continue;
				pDict[i, 0] = pair[0];
				pDict[i, 1] = pair[1];
			}
			return pDict;
		}

		public void ShowWindow(string window, string[,] parameters, bool isModal)
		{
			ShowWindow(window, parameters, null, isModal);
		}

		public void ShowWindow(string window, OnFinishDelegate onFinish, bool isModal)
		{
			ShowWindow(window, null, onFinish, isModal);
		}
		
		public virtual void ShowWindow(string window, string[,] parameters, OnFinishDelegate onFinish, bool isModal)
		{
			// An unknown name throws here, before the current window is hidden.
			var newWindow = GetViewModel<ViewModel>(window);
			ShowWindow(newWindow, parameters, true, onFinish, isModal);
		}

		public virtual void Back(OnFinishDelegate onFinish, bool isModal)
		{
			if(_windowStack.Count > 0) 
			{
				var pwindow = _windowStack.Pop();			
				// pushCurrent is false, so the window being left is not pushed; a second Back
				// therefore continues down the stack instead of returning to it.
				ShowWindow(pwindow, null, false, onFinish, isModal);
			} 
			else 
			{
				// With an empty stack, hiding pushes the current window and the callback then
				// clears the stack again. If no window is shown, neither the clear nor onFinish
				// runs.
				HideCurrentWindow(() =>
				{
					ClearStack();
					if(onFinish != null) onFinish();
				});
			}
		}

		public void Back()
		{
			Back(null, false);
		}

		public virtual void ShowMessageBox(string title, string message, PopupViewModel.DialogResult buttons, PopupViewModel.DialogCloseDelegate onClose)
		{
			// The base version only writes the title and message to the log.
			Debug.Log(title + ": " + message);
		}

		/// <summary>
		/// Shows the dialog from the viewmodel.
		/// </summary>
		/// <param name="popup">Popup.</param>
		/// <param name="onClose">On close.</param>
		public void ShowDialog(PopupViewModel popup, PopupViewModel.DialogCloseDelegate onClose)
		{
			ShowDialog(popup, onClose, null);
		}

		public virtual void ShowDialog(PopupViewModel popup, PopupViewModel.DialogCloseDelegate onClose, OnFinishDelegate onFinish)
		{
			// While a dialog is open, a new request is dropped without showing it or calling
			// onFinish.
			if (_currentDialog == null)
			{
				_currentDialog = popup;
				popup.ShowDialog(onClose);
				if (onFinish != null) onFinish();
			}
		}

		/// <summary>
		/// Shows the dialog by the name the viewmodel is registered with.
		/// </summary>
		/// <param name="popup">Popup.</param>
		/// <param name="onClose">On close.</param>
		public void ShowDialog(string popup, PopupViewModel.DialogCloseDelegate onClose)
		{
			ShowDialog(popup, onClose, null);
		}

		public virtual void ShowDialog(string popup, PopupViewModel.DialogCloseDelegate onClose, OnFinishDelegate onFinish)
		{
			ShowDialog(GetViewModel<PopupViewModel>(popup), onClose, onFinish);
		}

		/// <summary>
		/// Hides the current dialog with the specified result.
		/// </summary>
		/// <param name="result">Result.</param>
		public void HideDialog(PopupViewModel.DialogResult result)
		{
			HideDialog(result, null);
		}

		public virtual void HideDialog(PopupViewModel.DialogResult result, OnFinishDelegate onFinish)
		{
			if(_currentDialog != null)
			{
				_currentDialog.Close(result);
				// Cleared after Close so that the next ShowDialog is accepted.
				_currentDialog = null;
				if(onFinish != null) onFinish();
			}
		}
		
		public void ClearStack()
		{
			_windowStack.Clear();
		}
		
		public void ClearCurrentWindow()
		{
			// Forgets the current window without hiding it or pushing it onto the stack.
			_currentWindow = null;
		}

		public bool IsActive(ViewModel viewModel)
		{
			return _currentWindow == viewModel;
		}

		public bool IsWindowOpen()
		{
			return _currentWindow != null;
		}

		public bool IsDialogOpen()
		{
			return _currentDialog != null;
		}
		
		public string GetCurrentWindowName()
		{
			// Returns null when no window is shown.
			return _currentWindow == null ? null : _currentWindow.Name();
		}

		public ViewModel getCurrentWindow()
		{
			return _currentWindow;
		}
	}
}

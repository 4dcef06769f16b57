/*
 * Routes mouse, wheel and order input to the one InputMode that is current, and switches between
 * modes. The constructor starts the default mode. Starting any mode first stops the previous one,
 * then gives the new mode this manager and the order dispatcher, and starts it with the last
 * hovered hex. Stopping the current mode falls back to the default mode, while a request to stop a
 * mode that is not current is ignored. Every turn start stops the active mode, which returns input
 * to the default mode.
 */
using System;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Input {
    /// <summary>
    /// Abstracts the notion of key and mouse input in regards to masks and modifier keys
    /// </summary>
    public class InputManager {
        /// <summary>
        /// ATTENTION: Changing the numerical values might break existing mods/scenarios!
        /// </summary>
        [Flags]
        public enum ModifierKeys {
            /// <summary>
            /// Values are distinct bits so that modifiers combine; for example, ALT|SHIFT is 5.
            /// </summary>
            ALT = 1,
            CONTROL = 2,
            SHIFT = 4,
        }

        /// <summary>
        /// ATTENTION: Changing the numerical values might break existing mods/scenarios!
        /// </summary>
        public enum MouseFunction {
            NONE = 0,
            SELECT = 1,
            INTERACT = 2,
        }

        public ModifierKeys CurrentModifiers { get; set; }

        InputMode inputMode;
        InputMode defaultInputMode;

        /// <summary>
        /// Where was the mouse pointer when the last input event was fired?
        /// </summary>
        Hex? mouseOverHex;

        OrderDispatcher orderDispatcher;

        public InputManager(GameProcessor processor, OrderDispatcher orderDispatcher, InputMode defaultInputMode) {
            this.orderDispatcher = orderDispatcher;
            this.defaultInputMode = defaultInputMode;
            // inputMode is still null here, so no previous mode is stopped.
            startInputMode(defaultInputMode);
            processor.TurnStarted += processor_TurnStarted;
        }

        void processor_TurnStarted(object sender, GameProcessorEventArgs e) {
            StopInputMode(inputMode);
        }

        public void injectMouseOverHex(Hex? hex) {
            // Repeated reports of the same hex, including null, are dropped, so modes only see
            // changes.
            if (hex == mouseOverHex) return;
            mouseOverHex = hex;
            inputMode.setMouseOverHex(hex);
        }

        public InputMode GetInputMode() {
            return inputMode;
        }

        public void setDefaultInputMode(InputMode mode) {
            // Only changes which mode later fallbacks use; the currently running mode keeps
            // running.
            defaultInputMode = mode;
        }

        public void startInputMode(InputMode mode) {
            if (inputMode != null) {
                inputMode.Stop();
            }
            inputMode = mode;
            inputMode.Manager = this;
            inputMode.OrderDispatcher = orderDispatcher;
            // The new mode receives the last known hover hex so it can react before the next mouse
            // move.
            inputMode.Start(mouseOverHex);
        }

        public void StopInputMode(InputMode mode) {
            // If mode is the default mode and also current, this stops it and starts it again.
            if (inputMode != mode) return;
            startInputMode(defaultInputMode);
        }

        public void StopInputMode() {
            StopInputMode(inputMode);
        }

        public void injectMouseDown(InputManager.MouseFunction flags) {
            inputMode.mouseDown(flags);
        }

        public void injectMouseUp(InputManager.MouseFunction flags) {
            inputMode.mouseUp(flags);
        }

        public void injectMouseWheel(int delta) {
            inputMode.mouseWheel(delta);
        }

        public void InjectMiddleMouseDown() {
            inputMode.MiddleMouseDown();
        }

        public void InjectOrder(Order order) {
            inputMode.ExecuteOrder(order);
        }
    }
}

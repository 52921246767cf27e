/*
 * Turns Unity mouse and keyboard polling into per-frame input state for the scene. Update must run
 * once per frame. It fills the raw button flags and derives click, drag and drop for button 0 from
 * the time and distance since the press, with PointerClickClassifier deciding the split. It also
 * derives a pan delta while the button is held, and a single normalized key code, but only on
 * frames when button 0 is idle. Callers read the public fields after Update; most outputs are
 * reset at the top of each call, so they describe only the current frame.
 */
using Assets.Scripts.Conf;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    public class InputState
    {
        /// <summary>
        /// Owner of the user configuration that Init reads the game settings from.
        /// </summary>
        public DispatcherScript MyDispatcherScript;
        /// <summary>
        /// Game settings captured by Init; the minus-key branch of Update reads them, so Init must
        /// have run before Update.
        /// </summary>
        private GameSettings gset;
        /// <summary>
        /// Unity button 0 state for this frame: pressed this frame, held, released this frame.
        /// </summary>
        public bool down0, low0, up0;
        public Vector3 pos0;
        public bool down1, low1, up1;
        public Vector3 pos1;

        /// <summary>
        /// Gestures derived for button 0. A drag is reported while held, and a click or drop only
        /// on the release frame, cleared again on the next idle frame.
        /// </summary>
        public bool derClick0, derDrag0, derDrop0;
        /// <summary>
        /// Button 1 counterparts; ToString reports them, and Update only fills the raw button 1
        /// flags.
        /// </summary>
        public bool derClick1, derDrag1, derDrop1;

        /// <summary>
        /// Per-frame pinch and pan outputs; Update resets them to inactive, scale 1 and zero delta
        /// before reading input.
        /// </summary>
        public bool pinchActive;
        public float pinchScaleFactor = 1f;
        public Vector3 pinchCentroid;
        public Vector3 panDeltaScreen;
        public bool suppressPointer0Click;

        /// <summary>
        /// True from the press frame until the release has been classified; it lets the release
        /// frame be told apart from plain idle frames.
        /// </summary>
        private bool wasLow0;
        /// <summary>
        /// Press position and time; they are the reference for every drag and drop decision until
        /// the next press.
        /// </summary>
        public Vector3 lastDownPos0;
        private System.DateTime lastDownTs0;
        public Vector3 lastDownPos1;
        private System.DateTime lastDownTs1;
        private float lastPinchDistance;

        /// <summary>
        /// Position at the previous held frame, so panDeltaScreen is the per-frame movement, not
        /// the movement since the press.
        /// </summary>
        private Vector3 lastPanPos0;
        private bool panTracking;
        private bool multiTouchSaw;

        public KeyCode keyDown;

        /// <summary>
        /// Binds the dispatcher first so gset is ready, then puts every flag in its idle state. The
        /// MinValue timestamps are only read after a press has overwritten them.
        /// </summary>
        public InputState(DispatcherScript argDispatcherScript)
        {
            Init(argDispatcherScript);

            down0 = low0 = up0 = false;
            pos0 = Vector3.zero;
            wasLow0 = false;
            lastDownPos0 = Vector3.zero;
            lastDownTs0 = System.DateTime.MinValue;

            down1 = low1 = up1 = false;
            pos1 = Vector3.zero;
            lastDownPos1 = Vector3.zero;
            lastDownTs1 = System.DateTime.MinValue;

            keyDown = KeyCode.None;

            pinchActive = false;
            pinchScaleFactor = 1f;
            pinchCentroid = Vector3.zero;
            panDeltaScreen = Vector3.zero;
            suppressPointer0Click = false;
            lastPinchDistance = 0f;
            lastPanPos0 = Vector3.zero;
            panTracking = false;
            multiTouchSaw = false;
        }

        /// <summary>
        /// Clear outputs that must not carry over from the previous frame.
        /// </summary>
        public void Update()
        {
            keyDown = KeyCode.None;
            pinchActive = false;
            pinchScaleFactor = 1f;
            panDeltaScreen = Vector3.zero;
            suppressPointer0Click = false;

            down0 = Input.GetMouseButtonDown(0);
            low0  = Input.GetMouseButton(0);
            up0   = Input.GetMouseButtonUp(0);

            down1 = Input.GetMouseButtonDown(1);
            low1  = Input.GetMouseButton(1);
            up1   = Input.GetMouseButtonUp(1);

            // Both pointers share the mouse position.
            pos0 = pos1 = Input.mousePosition;

            // Press frame: store the reference point and time, clear earlier gestures and start
            // panning. The early return means no key is read on this frame.
            if ( down0 )
            {
                lastDownPos0  = pos0 ;
                lastDownTs0   = System.DateTime.Now ;
                wasLow0       = true;
                derDrag0      = false;
                derDrop0      = false;
                derClick0     = false;
                lastPanPos0   = pos0;
                panTracking   = true;
                return;
            }

            // Held frame: drag turns true once the classifier sees enough time or distance since
            // the press. pinchActive was cleared at the top of Update, so here only panTracking
            // decides whether a pan delta is produced. Returns before key handling.
            if ( low0 )
            {
                derDrag0 = determineTimeOrDistanceIsOver(lastDownPos0, lastDownTs0, pos0, System.DateTime.Now);
                if (panTracking && !pinchActive)
                {
                    panDeltaScreen = pos0 - lastPanPos0;
                    lastPanPos0 = pos0;
                }
                return;
            }

            // Release frame (button no longer held, press not yet classified). A drag always ends
            // as a drop; otherwise the whole press is classified now. Whatever is not a drop is a
            // click. For example, a press released at once in place yields derClick0 true and
            // derDrop0 false, if the classifier does not flag it.
            if ( wasLow0 )
            {
                if (!derDrag0)
                    derDrop0 = determineTimeOrDistanceIsOver(lastDownPos0, lastDownTs0, pos0, System.DateTime.Now);
                else
                    derDrop0 = true;

                derClick0 = !derDrop0;
                derDrag0  = false;
                wasLow0   = false;

                // Either flag cancels both click and drop for this release.
                if (suppressPointer0Click || multiTouchSaw)
                {
                    derClick0 = false;
                    derDrop0  = false;
                    return;
                }

                return;
            }

            // Idle frame: the click or drop set on the release frame lives for exactly that one
            // frame.
            derDrop0  = false;
            derClick0 = false;
            panTracking = false;

            // While a text field has focus, typed keys go to that field and keyDown stays None.
            if (UiTextInputFocus.IsAnyTmpInputFocused())
            {
                keyDown = KeyCode.None;
                return;
            }

            // The else-if chain reports at most one key per frame, in this priority order. Keypad
            // digits map to Alpha codes, and Return and KeypadEnter both map to Return.
            if ( Input.GetKeyDown(KeyCode.Escape) )
            {
                keyDown = KeyCode.Escape ;
            }
            else if ( Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) )
            {
                keyDown = KeyCode.Return;
            }
            else if ( Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1) )
            {
                keyDown = KeyCode.Alpha1;
            }
            else if ( Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2) )
            {
                keyDown = KeyCode.Alpha2;
            }
            else if ( Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3) )
            {
                keyDown = KeyCode.Alpha3;
            }
            else if ( Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4) )
            {
                keyDown = KeyCode.Alpha4;
            }
            else if ( Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5) )
            {
                keyDown = KeyCode.Alpha5;
            }
            else if ( Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6) )
            {
                keyDown = KeyCode.Alpha6;
            }
            else if ( Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7) )
            {
                keyDown = KeyCode.Alpha7;
            }
            else if ( Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8) )
            {
                keyDown = KeyCode.Alpha8;
            }
            else if ( Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9) )
            {
                keyDown = KeyCode.Alpha9;
            }
            else if ( Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0) )
            {
                keyDown = KeyCode.Alpha0;
            }
            else if (gset.AllowsNegativeInput()
                     && NumberRepresentation.Active.UsesMinus
                     && (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus)
                         || Input.GetKeyDown(KeyCode.Slash)))
            {
                keyDown = KeyCode.Minus;
            }
            else if ( Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete) )
            {
                keyDown = KeyCode.Delete;
            }
            else if ( Input.GetKeyDown(KeyCode.PageDown) )
            {
                keyDown = KeyCode.PageDown ;
            }
            else if ( Input.GetKeyDown(KeyCode.PageUp) )
            {
                keyDown = KeyCode.PageUp ;
            }
            else if ( Input.GetKeyDown(KeyCode.LeftArrow) )
            {
                keyDown = KeyCode.LeftArrow ;
            }
            else if ( Input.GetKeyDown(KeyCode.RightArrow) )
            {
                keyDown = KeyCode.RightArrow ;
            }
            else if ( Input.GetKeyDown(KeyCode.UpArrow) )
            {
                keyDown = KeyCode.UpArrow ;
            }
            else if ( Input.GetKeyDown(KeyCode.DownArrow) )
            {
                keyDown = KeyCode.DownArrow ;
            }
            else if (NumberRepresentation.Active.UsesChoiceFieldBase16 || NumberSet.Active.RequiresHexChoiceField)
            {
                if ( Input.GetKeyDown(KeyCode.A) )
                {
                    keyDown = KeyCode.A ;
                }
                else if ( Input.GetKeyDown(KeyCode.B) )
                {
                    keyDown = KeyCode.B ;
                }
                else if ( Input.GetKeyDown(KeyCode.C) )
                {
                    keyDown = KeyCode.C ;
                }
                else if ( Input.GetKeyDown(KeyCode.D) )
                {
                    keyDown = KeyCode.D ;
                }
                else if ( Input.GetKeyDown(KeyCode.E) )
                {
                    keyDown = KeyCode.E ;
                }
                else if ( Input.GetKeyDown(KeyCode.F) )
                {
                    keyDown = KeyCode.F ;
                }
                else
                {
                    keyDown = KeyCode.None ;
                }
            }
            else
            {
                keyDown = KeyCode.None ;
            }
        }

        /** 
         * DetermineTimeOrDistanceIsOver - True wenn Ziehen (Delta zu lang oder zu weit)
         */
        private bool determineTimeOrDistanceIsOver(Vector3 lastPos, System.DateTime lastTs, Vector3 currPos, System.DateTime currTs)
        {
            // Converts the elapsed time to seconds for the classifier; for example, 250 ms becomes
            // 0.25.
            return PointerClickClassifier.IsDragOrDrop(lastPos, currPos, (currTs - lastTs).TotalMilliseconds / 1000.0);
        }

        /** String-conversion for debugging purpose.
         */
        public override string ToString() {
            // Lists only pointers with a derived gesture, and the key only when one was pressed,
            // so idle frames print as "{}".
            bool anyEvent0 = derClick0 || derDrag0 || derDrop0;
            bool anyEvent1 = derClick1 || derDrag1 || derDrop1;
            return "{"
                + (anyEvent0 ? "EV0:{"
                    + (derClick0 ? " click" : "")
                    + (derDrag0 ? " drag" : "")
                    + (derDrop0 ? ",drop" : "")
                    + " pos:" + pos0.ToString()
                    + "}" : "")
                + (anyEvent1 ? "EV1:{"
                    + (derClick1 ? " click" : "")
                    + (derDrag1 ? " drag" : "")
                    + (derDrop1 ? ",drop" : "")
                    + " pos:" + pos1.ToString()
                    + "}" : "")
                + (keyDown != KeyCode.None ? " key:" + keyDown.ToString() : "")
                + "}";
        }

        /** Initialisierung un App-Kontext-Zuweisung.
         */
        public void Init(DispatcherScript argDispatcherScript)
        {
            // Must run before Update, since the settings lookup dereferences the dispatcher chain.
            MyDispatcherScript = argDispatcherScript;
            gset = MyDispatcherScript.MyUserConf.MyGameSettings;
        }
    }
}

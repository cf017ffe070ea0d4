using Android.Views;

namespace Garrino.Mobile.Droid.Helpers
{
    /// <summary>
    /// Remembers whether the last touch on its view ended as a tap (down then up, not cancelled),
    /// until ResetClicked. It never consumes the touch.
    /// </summary>
    public class TouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        private bool pressed;
        private bool clicked;

        public bool GetClicked() => clicked;

        public void ResetClicked() => clicked = false;

        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    pressed = true;
                    break;
                case MotionEventActions.Up:
                    clicked = pressed;
                    pressed = false;
                    break;
                case MotionEventActions.Cancel:
                    pressed = false;
                    break;
            }
            return false;
        }
    }
}

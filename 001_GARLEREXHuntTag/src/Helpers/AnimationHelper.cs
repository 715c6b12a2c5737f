using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GARLEREX.HuntTag.Helpers
{
    public class AnimationHelper
    {
        /// <summary>
        /// Moves the view side to side with a shrinking swing (15, 10, 5 units) and then centres it
        /// again.
        /// </summary>
        public async Task Shake(View view)
        {
            var timeout = 50;
            await view.TranslateTo(-15, 0, (uint)timeout);
            await view.TranslateTo(15, 0, (uint)timeout);
            await view.TranslateTo(-10, 0, (uint)timeout);
            await view.TranslateTo(10, 0, (uint)timeout);
            await view.TranslateTo(-5, 0, (uint)timeout);
            await view.TranslateTo(5, 0, (uint)timeout);

            // Each translation ends at a nonzero offset, so the view is put back at its resting X
            // once the six 50 ms steps, about 300 ms in all, are done.
            view.TranslationX = 0;
        }


        /// <summary>
        /// Slides the view down from above the parent's top edge into place. The parent must be a
        /// VisualElement or the cast throws.
        /// </summary>
        public async Task AnimateIn(View view, uint animateInMilliseconds = 2000)
        {
            // The action screen is completely hidden above the top of the viewing area of the screen.
            var parent = (VisualElement)view.Parent;
            // Measuring against the parent's size gives the height the view asks for, so it can
            // start exactly one full height above its resting place.
            var size = view.Measure(parent.Width, parent.Height);
            // The view is moved out of sight before it becomes visible, so it never shows at its
            // final spot first.
            view.TranslationY = -size.Request.Height;
            view.IsVisible = true;

            // After viewing for several seconds the action screen will slide up to the top of the screen 
            // and become hidden again.
            await view.TranslateTo(0, 0, animateInMilliseconds);
        }

        public async Task AnimateOut(View view, uint animateOutMilliseconds = 1000)
        {
            var parent = (VisualElement)view.Parent;
            var size = view.Measure(parent.Width, parent.Height);
            // A negative Y by the view's own requested height puts its bottom edge at the top of
            // the parent.
            var topOfPage = -size.Request.Height;

            await view.TranslateTo(0, topOfPage, animateOutMilliseconds);
        }

        public async Task AnimateInOut(View view, uint animateInMilliseconds = 2000, int animateOutDelay = 5000, uint animateOutMilliseconds = 1000)
        {
            // The continuations block on the delay and on the slide-out, so the awaited task ends
            // only after show, pause and hide have all run. With the defaults that is 2000 + 5000
            // + 1000 ms. The slide-out itself runs on the UI thread.
            await AnimateIn(view, animateInMilliseconds).ContinueWith(c =>
            {
                Task.Delay(animateOutDelay).ContinueWith(a =>
                {
                    Device.InvokeOnMainThreadAsync(() => AnimateOut(view, animateOutMilliseconds)).GetAwaiter().GetResult();
                }).GetAwaiter().GetResult();
            });
        }

        /// <summary>
        /// Fades to fully clear and back to opaque, 500 ms each way.
        /// </summary>
        public async Task FadeInOut(View view)
        {
            var timeout = 500;
            await view.FadeTo(0, (uint)timeout);
            await view.FadeTo(1, (uint)timeout);
        }

        public async Task FadeIn(View view)
        {
            var timeout = (uint)500;
            await view.FadeTo(1, timeout);
        }

        public async Task FadeOut(View view)
        {
            var timeout = (uint)500;
            await view.FadeTo(0, timeout);
        }

        public async Task Scale(View view, double scale = 2, uint length = 2000)
        {
            await view.ScaleTo(scale, length);
        }
    }
}

/*
 * A loading control that loops a fade animation over three boxes: each box fades in one after
 * another, then each fades out, then a short pause, and the cycle repeats. Start cancels any
 * running loop and launches a new one on the main thread with a fresh token. Stop cancels the
 * loop, and setting Autostart to true calls Start. The token is checked between fades, so a
 * cancelled loop finishes its current fade before it exits.
 */
namespace FenvaTix.App.Base.Controls
{
    public partial class LoadingIndicator
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(LoadingIndicator), Colors.White);

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public static readonly BindableProperty AutostartProperty = BindableProperty.Create(nameof(Autostart), typeof(bool), typeof(LoadingIndicator), false, propertyChanged: OnAutostartChanged);

        /// <summary>
        /// Holds the source for the loop currently running. When Start or Stop cancels it, the
        /// older loop sees its own token cancelled and stops at its next check.
        /// </summary>
        private CancellationTokenSource? _PerformAnimationCts;

        private static void OnAutostartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var indicator = (LoadingIndicator)bindable;
            // Only a change to true starts the loop. Setting false does not call Stop, so a
            // running animation keeps going.
            if(indicator.Autostart)
            {
                indicator.Start();
            }
        }

        public bool Autostart
        {
            get => (bool)GetValue(AutostartProperty);
            set => SetValue(AutostartProperty, value);
        }

        public LoadingIndicator()
        {
            InitializeComponent();
        }

        public void Start()
        {
            try
            {
                if(_PerformAnimationCts is not null)
                {
                    _PerformAnimationCts.Cancel();
                    _PerformAnimationCts = null;
                }

                // The local copy lets the lambda keep this run's token even after a later Start or
                // Stop replaces the field or sets it to null.
                var cts = _PerformAnimationCts = new CancellationTokenSource();
                MainThread.BeginInvokeOnMainThread(async() => await PerformAnimation(cts.Token));
            }
            catch(Exception)
            {
                //  Ignore
            }
        }

        public void Stop()
        {
            try
            {
                if(_PerformAnimationCts is not null)
                {
                    _PerformAnimationCts.Cancel();
                    _PerformAnimationCts = null;
                }
            }
            catch(Exception)
            {
                //  Ignore
            }
        }

        /// <summary>
        /// Returning early leaves the boxes at whatever opacity they had reached, and the next run
        /// resumes the fade-in from there.
        /// </summary>
        public async Task PerformAnimation(CancellationToken token)
        {
            try
            {
                if(token.IsCancellationRequested)
                {
                    return;
                }

                if(boxFirst is not null && boxFirst.Opacity < 1)
                {
                    // The duration scales with the remaining opacity: a box at 0.25 gets 600 *
                    // 0.75 = 450 ms. A box already at 1 is skipped.
                    await boxFirst.FadeTo(1, (uint)Math.Abs(600 * (1 - boxFirst.Opacity)));
                }

                if(token.IsCancellationRequested)
                {
                    return;
                }

                if(boxSecond is not null && boxSecond.Opacity < 1)
                {
                    await boxSecond.FadeTo(1, (uint)Math.Abs(600 * (1 - boxSecond.Opacity)));
                }

                if(token.IsCancellationRequested)
                {
                    return;
                }

                if(boxThird is not null && boxThird.Opacity < 1)
                {
                    await boxThird.FadeTo(1, (uint)Math.Abs(600 * (1 - boxThird.Opacity)));
                }

                if(token.IsCancellationRequested)
                {
                    return;
                }

                if(boxFirst is not null)
                {
                    await boxFirst.FadeTo(0, 300);
                }

                if(token.IsCancellationRequested)
                {
                    return;
                }

                if(boxSecond is not null)
                {
                    await boxSecond.FadeTo(0, 300);
                }

                if(token.IsCancellationRequested)
                {
                    return;
                }

                if(boxThird is not null)
                {
                    await boxThird.FadeTo(0, 300);
                }
                // After the pause, the recursive await starts the next cycle with the same token.
                // Each cycle awaits the next, so the chain of tasks grows until cancellation makes
                // one return.
                await Task.Delay(150);
                await PerformAnimation(token);
            }
            catch(TaskCanceledException)
            {
            }
            catch(ObjectDisposedException)
            {

            }
        }
    }
}

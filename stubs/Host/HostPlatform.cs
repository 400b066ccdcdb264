/*
 * Stands in for the phone's Xamarin.Forms platform (there is no Android device or Forms platform
 * for Linux here): one main thread running a queue, timers, a ticker for animations and the
 * platform services that Xamarin.Forms asks for. Nothing more.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace evbeRo.Host
{
    public class HostPlatform : IPlatformServices
    {
        private readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();
        private readonly Thread mMainThread;

        /// <summary>
        /// Raised when an app is started anew; timers and animations of the earlier app stop, as they
        /// would when its process ends.
        /// </summary>
        public int Generation { get; set; }

        public HostPlatform()
        {
            mMainThread = new Thread(Run) { IsBackground = true, Name = "main" };
            mMainThread.Start();
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            foreach (Action action in mQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("exception on the main thread: " + ex);
                }
            }
        }

        public void Post(Action action)
        {
            mQueue.Add(action);
        }

        /// <summary>
        /// Runs the function on the main thread and waits for its result.
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            if (!IsInvokeRequired)
            {
                return function();
            }
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public bool IsInvokeRequired { get { return Thread.CurrentThread != mMainThread; } }

        public string RuntimePlatform { get { return Device.Android; } }

        /// <summary>
        /// The stub always reports Unspecified, whereas the Android platform reports Light or Dark
        /// from the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme { get { return OSAppTheme.Unspecified; } }

        public void BeginInvokeOnMainThread(Action action)
        {
            Post(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            int generation = Generation;
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (generation != Generation || !callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public Ticker CreateTicker()
        {
            return new HostTicker(this);
        }

        public System.Reflection.Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>
        /// The stub gives a null stream for any URI, whereas the Android platform downloads it.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return Task.FromResult<Stream>(null);
        }

        /// <summary>
        /// The stub throws here, whereas the Android platform returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The stub does nothing, whereas the Android platform opens the URI in another app.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
        }

        public void QuitApplication()
        {
        }

        /// <summary>
        /// The stub gives 100 by 20 for any view and constraints, whereas the Android platform
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(100, 20));
        }

        private class MainThreadContext : SynchronizationContext
        {
            private readonly HostPlatform mPlatform;

            public MainThreadContext(HostPlatform platform)
            {
                mPlatform = platform;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                mPlatform.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                mPlatform.Invoke(() => { d(state); return true; });
            }
        }

        /// <summary>
        /// Drives the pages' animations at about 60 frames a second on the main thread.
        /// </summary>
        private class HostTicker : Ticker
        {
            private readonly HostPlatform mPlatform;
            private readonly int mGeneration;
            private Timer mTimer;

            public HostTicker(HostPlatform platform)
            {
                mPlatform = platform;
                mGeneration = platform.Generation;
            }

            protected override void EnableTimer()
            {
                mTimer = new Timer(_ => mPlatform.Post(() =>
                {
                    if (mGeneration != mPlatform.Generation)
                    {
                        DisableTimer();
                    }
                    else
                    {
                        SendSignals();
                    }
                }), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                mTimer?.Dispose();
                mTimer = null;
            }
        }
    }

    /// <summary>
    /// The system resources Xamarin.Forms asks the platform for: none beyond an empty dictionary.
    /// </summary>
    public class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}

/*
 * Runs two timers for a keep-alive exchange: a repeating sender timer that raises
 * keepAliveSendTimeoutReceived on every tick, and a one-shot listener timer that raises
 * shutdownReceived once if Reset is not called in time. Start must come first, since every other
 * method uses the timers it creates.
 */
namespace SyncLib.Messaging
{
    using System;
    using System.Timers;

    public class KeepAliveMonitor
    {
        private Timer _objKeepAliveTimerListener;
        private Timer _objKeepAliveTimerSender;

        public KeepAliveMonitor()
        {
        }

        public event EventHandler keepAliveSendTimeoutReceived;

        public event EventHandler shutdownReceived;

        public void Start()
        {
            // Default intervals are in milliseconds: a send tick every 30 s, and shutdown after 45
            // s without a Reset.
            this._objKeepAliveTimerListener = new Timer(45000);
            this._objKeepAliveTimerListener.Elapsed += this._objKeepAliveTimerListener_Elapsed;
            this._objKeepAliveTimerSender = new Timer(30000);
            this._objKeepAliveTimerSender.Elapsed += this._objKeepAliveTimerSender_Elapsed;
            this._objKeepAliveTimerListener.Start();
            this._objKeepAliveTimerSender.Start();
        }

        /// <summary>
        /// Timeouts are in milliseconds, and System.Timers.Timer rejects zero with an
        /// ArgumentException.
        /// </summary>
        public void Start(uint listenerTimeout, uint senderTimeout)
        {
            this._objKeepAliveTimerListener = new Timer(listenerTimeout);
            this._objKeepAliveTimerListener.Elapsed += this._objKeepAliveTimerListener_Elapsed;
            this._objKeepAliveTimerSender = new Timer(senderTimeout);
            this._objKeepAliveTimerSender.Elapsed += this._objKeepAliveTimerSender_Elapsed;
            this._objKeepAliveTimerListener.Start();
            this._objKeepAliveTimerSender.Start();
        }

        private void _objKeepAliveTimerSender_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.keepAliveSendTimeoutReceived != null)
                this.keepAliveSendTimeoutReceived(this, new EventArgs());
        }

        private void _objKeepAliveTimerListener_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The listener is stopped first so shutdownReceived fires only once, while the sender
            // timer keeps ticking until StopAll or Shutdown.
            this._objKeepAliveTimerListener.Stop();
            if (this.shutdownReceived != null)
                this.shutdownReceived(this, new EventArgs());
        }

        public void StopShutdown()
        {
            this._objKeepAliveTimerListener.Stop();
        }

        public void StopAll()
        {
            this._objKeepAliveTimerListener.Stop();
            this._objKeepAliveTimerSender.Stop();
        }

        /// <summary>
        /// Restarting pushes both deadlines a full interval ahead; with the defaults, a Reset every
        /// 20 s keeps both events from ever firing.
        /// </summary>
        public void Reset()
        {
            this._objKeepAliveTimerListener.Stop();
            this._objKeepAliveTimerListener.Start();

            this._objKeepAliveTimerSender.Stop();
            this._objKeepAliveTimerSender.Start();
        }

        /// <summary>
        /// Unlike StopAll, this also detaches the handlers, so a later Reset restarts the timers
        /// without raising either event.
        /// </summary>
        public void Shutdown()
        {
            this._objKeepAliveTimerListener.Elapsed -= this._objKeepAliveTimerListener_Elapsed;
            this._objKeepAliveTimerSender.Elapsed -= this._objKeepAliveTimerSender_Elapsed;
            this._objKeepAliveTimerListener.Stop();
            this._objKeepAliveTimerSender.Stop();
        }
    }
}

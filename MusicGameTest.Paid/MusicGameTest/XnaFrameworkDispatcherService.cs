/*
 * Keeps XNA's FrameworkDispatcher serviced inside a Silverlight phone app by calling
 * FrameworkDispatcher.Update on a DispatcherTimer. The timer starts when the application service
 * starts and stops when it stops. One Update call runs in the constructor, before the first tick.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Xna.Framework;

namespace MusicGameTest
{
    public class XnaFrameworkDispatcherService : IApplicationService
    {
        private DispatcherTimer timer;

        public XnaFrameworkDispatcherService()
        {
            // Timer to simulate the XNA Framework game loop (Microsoft.Xna.Framework.Game).
            timer = new DispatcherTimer();
            // TimeSpan ticks are 100 ns, so 333333 ticks is about 33.3 ms.
            timer.Interval = TimeSpan.FromTicks(333333); // 30 times per second
            timer.Tick += new EventHandler(OnTimerTick);
            FrameworkDispatcher.Update();
        }
        private void OnTimerTick(object sender, EventArgs args)
        {
            FrameworkDispatcher.Update();
        }
        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            timer.Start();
        }
        void IApplicationService.StopService()
        {
            timer.Stop();
        }
    }
}

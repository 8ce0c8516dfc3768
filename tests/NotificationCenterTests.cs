/*
 * Checks that postNotification runs every observer added for a name, in the order added.
 * removeNotificationObserver stops only the observer it is given, so after both are removed a post
 * runs none. The test uses the shared defaultCenter with a name of its own.
 */
using System.Collections.Generic;
using Xunit;

namespace com.dormetro.iw_driver.Tests
{
    public class NotificationCenterTests
    {
        [Fact]
        public void Every_observer_of_a_name_runs_until_it_is_removed()
        {
            List<string> calls = new List<string>();
            NotificationCenter.NotificationObserver first = (name, sender, info) => calls.Add("first " + info);
            NotificationCenter.NotificationObserver second = (name, sender, info) => calls.Add("second " + info);
            NotificationCenter center = NotificationCenter.defaultCenter;
            center.addNotificationObserver("TestName", first);
            center.addNotificationObserver("TestName", second);

            center.postNotification("TestName", this, 1);
            center.removeNotificationObserver("TestName", first);
            center.postNotification("TestName", this, 2);
            center.removeNotificationObserver("TestName", second);
            center.postNotification("TestName", this, 3);

            Assert.Equal(new[] { "first 1", "second 1", "second 2" }, calls);
        }
    }
}

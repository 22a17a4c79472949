/*
 * Tests that NotificationService.ProcessJson publishes on the hub only notifications it recognises
 * and that carry data. It ignores input that is not JSON, and it unwraps a USER_COMMAND only when
 * the inner command is SET_SETTINGS. No files are touched, so this class stays outside the Sandbox
 * collection.
 */
using System;
using System.Collections.Generic;
using DesktopBroadcaster.Client;
using DesktopBroadcaster.Client.Dto.Notifications;
using Xunit;

namespace DesktopBroadcaster.Tests
{
    public class NotificationServiceTests
    {
        [Fact]
        public void OnlyKnownTypesAndSetSettingsUserCommandsArePublished()
        {
            using (var hub = new MessageHub.MessageHub())
            {
                var published = new List<object>();
                hub.GetEvent<object>().Subscribe(published.Add);
                var service = new NotificationService(hub);

                // None of these is published: an unknown type, text that is not JSON, a
                // USER_COMMAND wrapping anything but SET_SETTINGS, and a known type with no data.
                service.ProcessJson("{\"type\": \"REBOOT\", \"data\": {}}");
                service.ProcessJson("not json");
                service.ProcessJson("{\"type\": \"USER_COMMAND\", \"data\": {\"json\": \"{\\\"type\\\": \\\"REBOOT\\\"}\"}}");
                service.ProcessJson("{\"type\": \"SNOOZE\"}");
                Assert.Empty(published);

                service.ProcessJson("{\"type\": \"USER_COMMAND\", \"data\": {\"json\": \"{\\\"type\\\": \\\"SET_SETTINGS\\\", \\\"data\\\": {\\\"window\\\": {\\\"canExit\\\": false}}}\"}}");
                // The inner JSON string is parsed into a SetSettings, and its window values are
                // kept.
                Assert.False(Assert.IsType<SetSettings>(Assert.Single(published)).Window.CanExit);
            }
        }
    }
}

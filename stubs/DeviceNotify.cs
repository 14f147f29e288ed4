// Stand-in for LibUsbDotNet's device notifier (LibUsbDotNet.DeviceNotify), which no package
// registry serves here. The operating system's device notifications are a host service, so this
// notifier notices drives itself, from a folder: USB_STANDIN_DIR names it, by default a folder
// "usb" beside the program. A file appearing there, named by a drive letter and holding the
// drive's device id (USB\VID_0781&PID_2372\0001), is that drive's arrival; the file removed is
// its removal. Each handler is called on the synchronization context it subscribed from, so a
// form's handlers run on its UI thread, as the real notifications come through a window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace LibUsbDotNet.DeviceNotify
{
    public interface IDeviceNotifier
    {
        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
    }

    public class DeviceNotifyEventArgs : EventArgs
    {
        private readonly string description;

        internal DeviceNotifyEventArgs(string description)
        {
            this.description = description;
        }

        public override string ToString()
        {
            return description;
        }
    }

    public static class DeviceNotifier
    {
        public static IDeviceNotifier OpenDeviceNotifier()
        {
            string folder = Environment.GetEnvironmentVariable("USB_STANDIN_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usb");
            }
            return new FolderDeviceNotifier(folder);
        }
    }

    internal class FolderDeviceNotifier : IDeviceNotifier
    {
        private const int PollMilliseconds = 200;

        private readonly string folder;
        private readonly Timer timer;
        private readonly List<KeyValuePair<EventHandler<DeviceNotifyEventArgs>, SynchronizationContext>> handlers =
            new List<KeyValuePair<EventHandler<DeviceNotifyEventArgs>, SynchronizationContext>>();
        private Dictionary<string, string> drives;

        public FolderDeviceNotifier(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            drives = readDrives();
            timer = new Timer(poll, null, PollMilliseconds, Timeout.Infinite);
        }

        public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify
        {
            add
            {
                lock (handlers)
                {
                    handlers.Add(new KeyValuePair<EventHandler<DeviceNotifyEventArgs>, SynchronizationContext>(value, SynchronizationContext.Current));
                }
            }
            remove
            {
                lock (handlers)
                {
                    int index = handlers.FindLastIndex(h => h.Key == value);
                    if (index >= 0)
                    {
                        handlers.RemoveAt(index);
                    }
                }
            }
        }

        private Dictionary<string, string> readDrives()
        {
            Dictionary<string, string> found = new Dictionary<string, string>();
            foreach (string file in Directory.GetFiles(folder))
            {
                try
                {
                    found[Path.GetFileName(file)] = File.ReadAllText(file).Trim();
                }
                catch (IOException)
                {
                    // removed or still being written: the next poll sees it
                }
            }
            return found;
        }

        private void poll(object state)
        {
            try
            {
                Dictionary<string, string> now = readDrives();
                foreach (KeyValuePair<string, string> drive in now)
                {
                    if (!drives.ContainsKey(drive.Key))
                    {
                        raise("[DeviceType:Volume] [EventType:DeviceArrival] [Letter:" + drive.Key + "]");
                    }
                }
                foreach (KeyValuePair<string, string> drive in drives)
                {
                    if (!now.ContainsKey(drive.Key))
                    {
                        raise("[DeviceType:DeviceInterface] [EventType:DeviceRemoveComplete] [Name:\\\\?\\" + drive.Value.Replace('\\', '#') + "]");
                    }
                }
                drives = now;
            }
            finally
            {
                timer.Change(PollMilliseconds, Timeout.Infinite);
            }
        }

        private void raise(string description)
        {
            DeviceNotifyEventArgs args = new DeviceNotifyEventArgs(description);
            List<KeyValuePair<EventHandler<DeviceNotifyEventArgs>, SynchronizationContext>> current;
            lock (handlers)
            {
                current = new List<KeyValuePair<EventHandler<DeviceNotifyEventArgs>, SynchronizationContext>>(handlers);
            }
            foreach (KeyValuePair<EventHandler<DeviceNotifyEventArgs>, SynchronizationContext> handler in current)
            {
                EventHandler<DeviceNotifyEventArgs> callback = handler.Key;
                if (handler.Value != null)
                {
                    handler.Value.Post(state => callback(this, args), null);
                }
                else
                {
                    callback(this, args);
                }
            }
        }
    }
}

// Stand-in for the Unity engine's UnityEngine.XR device API (InputDevices, InputDevice, CommonUsages, XRSettings): devices and their feature values are added by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    /// <summary>
    /// Devices live in one static table keyed by a rising integer id, and an InputDevice holds only
    /// that id, so each feature read looks the device up again and a disconnected one reports
    /// false. Here XRSettings.isDeviceActive only means that some connected device has the
    /// HeadMounted flag, and a host reset empties the table.
    /// </summary>
    [Flags]
    public enum InputDeviceCharacteristics : uint
    {
        None = 0, HeadMounted = 1, Camera = 2, HeldInHand = 4, HandTracking = 8, EyeTracking = 16,
        TrackedDevice = 32, Controller = 64, TrackingReference = 128, Left = 256, Right = 512, Simulated6DOF = 1024
    }

    public struct InputFeatureUsage<T>
    {
        public InputFeatureUsage(string usageName) { name = usageName; }
        public string name { get; }
    }

    public static class CommonUsages
    {
        public static InputFeatureUsage<bool> userPresence = new InputFeatureUsage<bool>("UserPresence");
    }

    public struct InputDevice
    {
        internal readonly int id;
        internal InputDevice(int id) { this.id = id; }

        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value)
        {
            var d = InputDevices.Get(id);
            if (d != null && usage.name != null && d.features.TryGetValue(usage.name, out var v) && v is bool b) { value = b; return true; }
            value = false;
            return false;
        }

        // Host: sets a feature value the device reports (e.g. CommonUsages.userPresence).
        public void HostSetFeatureValue<T>(InputFeatureUsage<T> usage, T value)
        {
            var d = InputDevices.Get(id) ?? throw new InvalidOperationException("device not connected");
            d.features[usage.name] = value;
        }
    }

    public static class InputDevices
    {
        internal sealed class Device { public string name; public InputDeviceCharacteristics characteristics; public readonly Dictionary<string, object> features = new Dictionary<string, object>(); }

        static readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();
        static int nextId = 1;

        internal static Device Get(int id) => devices.TryGetValue(id, out var d) ? d : null;

        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices)
        {
            inputDevices.Clear();
            foreach (var kv in devices)
                if ((kv.Value.characteristics & desiredCharacteristics) == desiredCharacteristics) inputDevices.Add(new InputDevice(kv.Key));
        }

        // Host: connects a device; it stays until HostDisconnect or Host.Reset.
        public static InputDevice HostConnect(string name, InputDeviceCharacteristics characteristics)
        {
            int id = nextId++;
            devices[id] = new Device { name = name, characteristics = characteristics };
            return new InputDevice(id);
        }

        public static void HostDisconnect(InputDevice device) => devices.Remove(device.id);

        internal static bool AnyHeadMounted()
        {
            foreach (var d in devices.Values) if ((d.characteristics & InputDeviceCharacteristics.HeadMounted) != 0) return true;
            return false;
        }

        [StandIn.HostHook(StandIn.HostPhase.Reset)]
        static void HostReset() => devices.Clear();
    }

    public static class XRSettings
    {
        // A headset is active when the host has connected a head-mounted device.
        public static bool isDeviceActive => InputDevices.AnyHeadMounted();
    }
}

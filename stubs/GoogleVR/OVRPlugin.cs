// Stand-in for Oculus' OVRPlugin: no headset here, so the battery reads 0 and the CPU/GPU levels are plain settable numbers.
public static class OVRPlugin
{
    public static float batteryTemperature
    {
        get { return 0f; }
    }

    public static int cpuLevel { get; set; }
    public static int gpuLevel { get; set; }
}

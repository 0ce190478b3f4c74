using System;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class MemoryUtil
  {
    private static readonly Lazy<MemoryUtil> lazy = new Lazy<MemoryUtil>(() => new MemoryUtil());

    /// <summary>
    /// Lazy singleton, created on first access to Instance.
    /// </summary>
    public static MemoryUtil Instance { get { return lazy.Value; } }

    /// <summary>
    /// Consctruct a new MemoryUtil instance.
    /// </summary>
    private MemoryUtil() { }

    /// <summary>
    /// Bytes of physical memory free at the moment of the call.
    /// </summary>
    public ulong AvailableMemory
    {
      get
      {
        return new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory;
      }
    }
  }
}

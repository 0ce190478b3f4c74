/*
 * A lazily created singleton whose KillSwitchActive property returns a compile-time constant. A
 * separate private property compares the current local time with a fixed cutoff built from the
 * year, month and day constants.
 */
using System;

namespace Autodesk.TeldeVan.Excalibur
{
  internal sealed class KillSwitch
  {
    private const int KILL_YEAR = 2025;
    private const int KILL_MONTH = 4;
    private const int KILL_DAY = 1;
    private const bool KILL_SWITCH_ACTIVE = false;

    private static readonly Lazy<KillSwitch> lazy = new Lazy<KillSwitch>(() => new KillSwitch());

    DateTime KILL_TIME = new DateTime(KILL_YEAR, KILL_MONTH, KILL_DAY);

    internal static KillSwitch Instance { get { return lazy.Value; } }

    private KillSwitch() { }

    private bool KillDataExpired { get { return DateTime.Now > KILL_TIME; } }

    internal bool KillSwitchActive
    {
      get
      {
        return KILL_SWITCH_ACTIVE;
      }
    }
  }
}

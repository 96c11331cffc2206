/*
 * Watches for Windows device-change broadcasts through a hidden native window and raises
 * DeviceChanged when a port-type device arrives or is fully removed. The constructor creates the
 * window handle, after which the system delivers WM_DEVICECHANGE messages to WndProc. Only arrival
 * and remove-complete messages whose broadcast header reports a port device type become events,
 * and every message is then passed on to default handling.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BaseData
{
  public class DeviceChange : NativeWindow
  {
    const int WS_EX_TOOLWINDOW = 0x00000080;
    const int WS_POPUP = unchecked((int)0x80000000);
    const int WM_DEVICECHANGE = 0x00000219;  // device change event
    const int DBT_APPYBEGIN = 0x00000000;
    const int DBT_APPYEND = 0x00000001;
    const int DBT_DEVNODES_CHANGED = 0x00000007;
    const int DBT_QUERYCHANGECONFIG = 0x00000017;
    const int DBT_CONFIGCHANGED = 0x00000018;
    const int DBT_CONFIGCHANGECANCELED = 0x00000019;
    const int DBT_MONITORCHANGE = 0x0000001B;
    const int DBT_SHELLLOGGEDON = 0x00000020;
    const int DBT_CONFIGMGAPI32 = 0x00000022;
    const int DBT_VXDINITCOMPLETE = 0x00000023;
    const int DBT_VOLLOCKQUERYLOCK = 0x00008041;
    const int DBT_VOLLOCKLOCKTAKEN = 0x00008042;
    const int DBT_VOLLOCKLOCKFAILED = 0x00008043;
    const int DBT_VOLLOCKQUERYUNLOCK = 0x00008044;
    const int DBT_VOLLOCKLOCKRELEASED = 0x00008045;
    const int DBT_VOLLOCKUNLOCKFAILED = 0x00008046;
    const int DBT_DEVICEARRIVAL = 0x00008000;
    const int DBT_DEVICEQUERYREMOVE = 0x00008001;
    const int DBT_DEVICEQUERYREMOVEFAILED = 0x00008002;
    const int DBT_DEVICEREMOVEPENDING = 0x00008003;
    const int DBT_DEVICEREMOVECOMPLETE = 0x00008004;
    const int DBT_DEVICETYPESPECIFIC = 0x00008005;

    public DeviceChange()
    {
      // Without WS_VISIBLE the window stays hidden, and WS_EX_TOOLWINDOW keeps it off the taskbar.
      // The handle must exist before any WM_DEVICECHANGE can be received.
      CreateParams cp = new CreateParams();
      cp.ExStyle = DeviceChange.WS_EX_TOOLWINDOW;
      cp.Style = DeviceChange.WS_POPUP;
      CreateHandle(cp);
    }

    [System.Security.Permissions.SecurityPermission(
    System.Security.Permissions.SecurityAction.LinkDemand,
    Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
    protected override void WndProc(ref Message m)
    {
      if (m.Msg == DeviceChange.WM_DEVICECHANGE)
      {
        // WParam carries the event code; for the two handled codes LParam points to a broadcast
        // header, whose device type is read before deciding whether to raise the event.
        switch (m.WParam.ToInt32())
        {
          case DBT_DEVICEARRIVAL:
            DEV_BROADCAST_HDR hdr1 = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_HDR));
            if (hdr1.dbch_devicetype == DeviceType.DBT_DEVTYP_PORT)
              OnChange(new DeviceChangeEventArgs(DeviceChangeEventType.DeviceInserted));
            break;
          case DBT_DEVICEREMOVECOMPLETE:
            DEV_BROADCAST_HDR hdr2 = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_HDR));
            if (hdr2.dbch_devicetype == DeviceType.DBT_DEVTYP_PORT)
              OnChange(new DeviceChangeEventArgs(DeviceChangeEventType.DeviceRemoved));
            break;
        }
      }
      // Called for every message, handled or not, so default window processing still runs.
      base.WndProc(ref m);
    }

    /// <summary>
    /// Invoked from WndProc, so handlers run on the thread that processes this window's messages;
    /// with no subscribers nothing happens.
    /// </summary>
    private void OnChange(DeviceChangeEventArgs ea)
    {
      if (this.DeviceChanged != null)
        DeviceChanged(this, ea);
    }

    public event EventHandler<DeviceChangeEventArgs> DeviceChanged;
  }

  public class DeviceChangeEventArgs : EventArgs
  {
    private DeviceChangeEventType changeType;

    public DeviceChangeEventType ChangeType
    {
      get { return changeType; }
      set { changeType = value; }
    }
    /// <summary>
    /// Sets the change kind through the public setter, so handlers receive it already filled in.
    /// </summary>
    public DeviceChangeEventArgs(DeviceChangeEventType type)
    {
      ChangeType = type;
    }
  }
}

/*
 * Plain holder for one Windows service's name, display name, description, image path, start type
 * and version.
 */
using System;

namespace Zenlanix.Service.Monitor
{
  public class WinServiceInfo
  {
    public string ServiceName { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public string ImagePath { get; set; }
    public string StartType { get; set; }
    public string Version { get; set; }
  }
}

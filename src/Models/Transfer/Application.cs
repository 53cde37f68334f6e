/*
 * Plain transfer object of public string fields describing one client application and its servers,
 * with no behavior.
 */
using System;

namespace LandeTec.Models.Transfer
{
  public class Application
  {
    public String appId;
    public String idclient;
    public String client_name;
    public String client_server;
    public String client_version;
    public String app_code;
    public String activation_code;
    public String client_lastUpdated;
    public String client_vcaredev;
    public String client_appServer;
  }
}

/*
 * Plain transfer object of public string fields for a client configuration; every value, flags
 * included, is text.
 */
using System;

namespace LandeTec.Models.Transfer
{
  public class ClientConfiguration
  {
    public String client_version;
    public String client_vcaredev;
    public String client_server;
    public String client_estimote;
    public String client_appServer;
    public String client_has_correspondence;
    public String client_use_alternative;
  }
}

/*
 * Plain transfer object for one beacon: text fields plus integer major, minor and power values.
 */
using System;

namespace LandeTec.Models.Transfer
{
  public class EstimoteBeacon
  {
    public String Description;
    public String Uuid;
    public int Major;
    public int Minor;
    public int MeasuredPower;
  }
}

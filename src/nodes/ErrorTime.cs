/*
 * Holds a device date-time as a plain string field.
 */
using System;

namespace LandeTec.nodes
{
    public class ErrorTime
    {
        public String devicedatetime;
    }
}

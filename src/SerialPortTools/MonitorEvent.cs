/*
 * The two device changes that can be watched for: insertion and removal.
 */
using System.Management;

namespace SerialPortTools
{
    public enum MonitorEvent { Insertion, Removal }
}

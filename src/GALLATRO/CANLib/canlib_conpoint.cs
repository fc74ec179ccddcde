/*
 * Groups one connection point's parsed attributes (make, ID, name, details, decoded binary) with
 * its owning library and its FUNCTION entries; ReadXML sets mru to the largest function stamp.
 */
using System;
using System.Collections.Generic;

namespace GALLATRO.CANLib
{
  public class canlib_conpoint
  {
    public int ID;
    public String Name;
    public byte Make;
    public String Details;
    public byte[] Bin;
    public CANLib Owner;
    public long mru;

    public List<canlib_const> Functions;

    public canlib_conpoint(CANLib theOwner, byte aMake, int anID, string aName, string someDetail, byte [] BinData)
    {
      ID = anID;
      Name = aName;
      Make = aMake;
      Details = someDetail;
      Bin = BinData;
      Owner = theOwner;

      Functions = new List<canlib_const>();
    }
  }
}

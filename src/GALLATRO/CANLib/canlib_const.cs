/*
 * Represents one byte ID with a name, notes, units and stamp, used by CANLib for makes, flags and
 * conpoint functions. Owner links a function to its conpoint, and through it to the library. When
 * no name was given, Name falls back to the library flag with the same ID, so a FUNCTION without a
 * Name attribute shows the matching flag's name.
 */
namespace GALLATRO.CANLib
{
  public class canlib_const
  {
    public const byte canFlags_RPM = 0x40;

    public const byte canFlags_Speed = 0x41;
    public const byte canFlags_RPM_EngineRun = 0x42;
    public const byte canFlags_RPM_EngineRun_Monitor = 0x43;
    public const byte canFlags_OilPressure = 0x44;
    public const byte canFlags_WaterCoolantTemp = 0x45;
    public const byte canFlags_FuelLevel = 0x46;
    public const byte canFlags_Temp1 = 0x47;
    public const byte canFlags_Temp2 = 0x48;
    public const byte canFlags_Temp3 = 0x49;
    public const byte canFlags_Temp4 = 0x4A;

    public byte ID;
    public string Notes;
    public string Units;
    public long Stamp;
    public canlib_conpoint Owner;

    private string _name;
    public string Name
    {
      get
      {
        if (_name == null)
        {
          if (Owner?.Owner!=null)
          {
          // Find returns the first match or null, so an ID with no flag gives a null name, and
          // among duplicate flag IDs the first one loaded wins.
          canlib_const temp = Owner.Owner.flags.Find((canlib_const a) => { return a.ID == this.ID; });
            return temp?.Name;
          }
        return null;
        }
        return _name;
      }
      set
      {
        _name = value;
      }
    }

    public canlib_const(canlib_conpoint theOwner, byte anID, string aName, string aNote, string aUnit)
    {
      ID = anID;
      Name = aName;
      Notes = aNote;
      Units = aUnit;
      Stamp = 0;
      Owner = theOwner;
    }

    /// <summary>
    /// Same as the other constructor but also records the stamp, which that one leaves at 0.
    /// </summary>
    public canlib_const(canlib_conpoint theOwner, byte anID, string aName, string aNote, string aUnit, long aStamp)
    {
      ID = anID;
      Name = aName;
      Notes = aNote;
      Units = aUnit;
      Stamp = aStamp;
      Owner = theOwner;
    }
  }
}

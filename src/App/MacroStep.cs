/*
 * Represents one serializable macro step with reset, shallow copy and field-by-field comparison.
 */
using System;

namespace App
{
  [Serializable]
  public class MacroStep
  {
    public bool IsKeyUp;
    public byte map;
    public int wDelay;
    public byte command;   //command

    public MacroStep()
    {
      InitValue();
    }

    public void InitValue()
    {
      IsKeyUp = false;
      map = 0;
      wDelay = 0;
      command = 0;
    }

    /// <summary>
    /// Sets three fields from the arguments; command is always reset to 0.
    /// </summary>
    public void InitValue(bool _IsKeyUp, byte _map, int _wDelay)
    {
      IsKeyUp = _IsKeyUp;
      map = _map;
      wDelay = _wDelay;
      command = 0;
    }

    public MacroStep Clone()
    {
        // All fields are value types, so the memberwise copy is fully independent.
        return (MacroStep)MemberwiseClone();
    }


    public bool Compare(MacroStep _macroStep)
    {
        // True only when all four fields match; a null argument throws.
        if (IsKeyUp == _macroStep.IsKeyUp && 
            map == _macroStep.map &&
            wDelay == _macroStep.wDelay &&
            command == _macroStep.command)
        {
            return true;
        }

        return false;
    }
  }
}

/*
 * Returns true while today's date is on or before a fixed cutoff date, parsed with the invariant
 * culture, and false afterwards.
 */
using System;
using System.Globalization;

namespace Lotus
{
  class Lotus_ComponentProperties
  {
    public Lotus_ComponentProperties()
    {
    }

    public bool isValid()
    {
      DateTime trialEnd = DateTime.ParseExact("06/30/2030", "MM/dd/yyyy", CultureInfo.InvariantCulture);
      DateTime today = DateTime.Today;
      if (trialEnd < today)
      {
        return false;
      }
      return true;
    }
  }
}

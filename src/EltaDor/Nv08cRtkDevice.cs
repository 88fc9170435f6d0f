/*
 * Records one receiver device with a numeric id, model text, ship date and ship firmware number,
 * all passed to its only constructor.
 */
using System;

namespace EltaDor
{
    public class Nv08cRtkDevice
    {
        public long Id { get; set; }
        public string Model { get; set; }
        public DateTime ShipDate { get; set; }
        public int ShipFw { get; set; }

        public Nv08cRtkDevice(long idn, string mdl, DateTime sdt, int sfw)
        {
            Id = idn;
            Model = mdl;
            ShipDate = sdt;
            ShipFw = sfw;
        }
    }
}

/*
 * Computes the trip time of one protection curve at a given current. GetPoint chooses the formula
 * from type: the six inverse kinds call InverseCurve with their own k, alpha and c constants,
 * while the definite-time kinds return DefTime converted to milliseconds. It returns null when the
 * current lies on the non-trip side of i_set or the type is None. Otherwise it pairs the time in
 * milliseconds with the current multiplied by 1000. All settings are public fields read at call
 * time, so changing one changes the next point returned.
 */
namespace Dalleno.ZalriRia.Dependencies.Dalleno.Helpers
{
    using System;

    public class ReferenceCurve
    {
        //IEC A – Inverse type  //AKA Inverse
        //IEC B – Very inverse type
        //IEC C – Extremely inverse type
        //IEC D – Moderately inverse curve (IEEE)
        //IEC E – Very inverse type (IEEE)
        //IEC F – Extremely inverse type (IEEE)
        //Def Time      //AKA Definite Time
        //I<            //AKA Definite Time Under
        //I>            //AKA Definite Time Over

        public ReferenceCurveType type;                 //What type of trip is it?
        /// <summary>
        /// Pickup current: over curves give a point only at or above it, the under curve only at or
        /// below it, and inverse curves divide the current by it.
        /// </summary>
        public double i_set;                            //Trip OC reference current
        /// <summary>
        /// Scales the whole inverse-curve time, constant c included; the definite-time branches
        /// never read it.
        /// </summary>
        public double timeMultiplier;                   //Time multiplier 
        public int GraphResolution;
        public double I_max;                            //Max current value

        /// <summary>
        /// Given in seconds; the definite-time helpers multiply it by 1000 and return milliseconds.
        /// </summary>
        public double DefTime;                          //Trip time for Definite time
        /// <summary>
        /// Unlike DefTime this is compared in milliseconds: InverseCurve returns it in place of any
        /// computed time not above it.
        /// </summary>
        public double MinTime;                          //Min trip time, only on some curves. Max trip time is in DefTime var above.

        public bool inUse;

        /// <summary>
        /// Callers divide the returned Current by 1000 to get the input current back.
        /// </summary>
        public ReferenceCurvePoint GetPoint(double current)
        {
            switch (this.type)
            {
                // Example: timeMultiplier 1 and current twice i_set give 2^0.02 - 1 ≈ 0.01396,
                // then 0.14 / 0.01396 ≈ 10.03 s, returned as roughly 10029 ms.
                case ReferenceCurveType.IEC_A_Inverse:
                    if (current >= i_set)
                    {
                        double time = InverseCurve(this.timeMultiplier, 0.14, current, i_set, 0.02, 0);
                        double currentm = current * 1000.0;
                        return new ReferenceCurvePoint(time, currentm);
                    }
                    break;
                case ReferenceCurveType.IEC_C_Extremely_Inverse:
                    if (current >= i_set)
                    {
                        double time = InverseCurve(this.timeMultiplier, 80.0, current, i_set, 2.0, 0);
                        double currentm = current * 1000.0;
                        return new ReferenceCurvePoint(time, currentm);
                    }
                    break;
                case ReferenceCurveType.IEC_B_Very_Inverse:
                    if (current >= i_set)
                    {
                        double time = InverseCurve(this.timeMultiplier, 13.5, current, i_set, 1, 0);
                        double currentm = current * 1000.0;
                        return new ReferenceCurvePoint(time, currentm);
                    }
                    break;
                case ReferenceCurveType.IEC_F_IEEE_Extremely_Inverse:
                    if (current >= i_set)
                    {
                        // The IEEE kinds add c inside the multiplier: at twice i_set with
                        // multiplier 1 this gives 28.2 / 3 + 0.1217 = 9.5217 s, or 9521.7 ms.
                        double time = InverseCurve(this.timeMultiplier, 28.2, current, this.i_set, 2, 0.1217);
                        double currentm = current * 1000.0;
                        return new ReferenceCurvePoint(time, currentm);
                    }
                    break;
                case ReferenceCurveType.IEC_D_IEEE_Moderately_Inverse:
                    if (current >= i_set)
                    {
                        double time = InverseCurve(this.timeMultiplier, 0.0515, current, this.i_set, 0.02, 0.114);
                        double currentm = current * 1000.0;
                        return new ReferenceCurvePoint(time, currentm);
                    }
                    break;
                case ReferenceCurveType.IEC_E_IEEE_Very_Inverse:
                    if (current >= i_set)
                    {
                        double time = InverseCurve(this.timeMultiplier, 19.61, current, this.i_set, 2, 0.491);
                        double currentm = current * 1000.0;
                        return new ReferenceCurvePoint(time, currentm);
                    }
                    break;
                // Both kinds share one branch: a fixed time once the current reaches i_set,
                // whatever its size above that.
                case ReferenceCurveType.Definite_Time:
                case ReferenceCurveType.Definite_Time_Over:
                    if (current >= i_set)
                    {
                        double time = DefiniteTime(current, i_set, DefTime);
                        double currentm = current * 1000.0;
                        return new ReferenceCurvePoint(time, currentm);
                    }
                    break;
                case ReferenceCurveType.Definite_Time_Under:
                    // The under kind reverses the test and trips at or below i_set.
                    if (current <= i_set)
                    {
                        double time = DefiniteTimeUnder(current, i_set, DefTime);
                        double currentm = current * 1000.0;
                        return new ReferenceCurvePoint(time, currentm);
                    }
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Example: defTime 0.3 returns 300 when i_current reaches i_set, otherwise -1.
        /// </summary>
        private double DefiniteTime(double i_current, double i_set, double defTime)
        {
            double time = defTime * 1000.0; // convert sekunder til ms
            if (i_current >= i_set)
            {
                return time;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Mirror of DefiniteTime with the comparison reversed, so the current equal to i_set trips
        /// both kinds.
        /// </summary>
        private double DefiniteTimeUnder(double i_current, double i_set, double defTime)
        {
            double time = defTime * 1000.0; // convert sekunder til ms
            if (i_current <= (i_set))
            {
                return time;
            }
            else
            {
                return -1;
            }
        }

        private double InverseCurve(double tm, double k, double i, double i_set_l, double alpha, double c)
        {
            // Time in seconds is tm * (k / ((i / i_set)^alpha - 1) + c); when i equals i_set the
            // divisor is 0, and with positive k and tm the result is positive infinity.
            double time = tm * ((k / (Math.Pow((i / i_set_l), alpha) - 1)) + c);
            // A time at or below MinTime, or a NaN result, fails this test and MinTime is returned
            // instead.
            if ((time * 1000.0) > MinTime)
            {
                return ((time * 1000.0)); // convert till millisecs 
            }
            else
            {
                return MinTime;
            }
        }
    }
}

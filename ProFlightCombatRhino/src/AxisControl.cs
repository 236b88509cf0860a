using Zalvazo.WPF_ControlLib;
using ProFlightCombat.Components;

namespace ProFlightCombat.Rhino
{
    /// <summary>
    /// Holds one axis's stored and edited curve values, and a 2048-point lookup table built from
    /// the stored values. The table is used to place the live crosshair on the curve.
    /// </summary>
    public class AxisControl
    {
        // Fields
        const int CurveLookupArraySize = 2048;
        /// <summary>
        /// Setting BitCount recomputes MaxAxisValue, so BitCount must be set before any crosshair
        /// lookup.
        /// </summary>
        int m_bitCount;                         //bit count of the axis (used to calculate the max value of the axis).
        /// <summary>
        /// Lookup table from UpdateCurve. It stays null until StoredValues is first set, so
        /// crosshair lookups need a stored value first.
        /// </summary>
        int[] m_curveValues;                    // array of response curve values.
        CurveValues m_storedValues;             // stored Response curve Values.
        AxisResponseCurve m_curve = new AxisResponseCurve();    // response curve calculator

        // Properties

        public ProgressRadioButtton UserControl { get; set; }   // the user control that interfaces with the user for the axis.

        public uint HidId { get; set; }     // the hid Id of the axis.

        public bool IsReversed { get; set; }        // whether the axis is reversed.

        /// <summary>
        /// Worked example: BitCount 10 fills the low ten bits (1023), then subtracts one, giving
        /// MaxAxisValue 1022. BitCount 0 yields -1.
        /// </summary>
        public int BitCount
        {
            get { return m_bitCount; }
            set
            {
                m_bitCount = value;
                // Reset first so the loop builds the mask from zero, not on top of the previous
                // value.
                MaxAxisValue = 0;
                // calculate the how many bits need to be enabled according to the count supplied.
                for (int i = 0; i < value; i++)
                {
                    MaxAxisValue <<= 1;      // shift each bit up by one. 
                    MaxAxisValue |= 1;         // enable the lowest bit.
                }
                MaxAxisValue -= 1;
            }
        }

        public int MaxAxisValue { get; private set; }   // the axis max value.

        public CurveValues StoredValues
        {
            get { return m_storedValues; }
            // Every assignment rebuilds the lookup table. In-place copies into the existing object
            // do not, which is why callers call UpdateCurve afterwards.
            set
            {
                m_storedValues = value;
                UpdateCurve();      // update the response curve calculator as the curve values have changed.
            }
        }

        public CurveValues CurrentValues { get; set; }  // the current values the user has entered.

        // Methods

        public ProgressRadioButtton.State UpdateProgressRadioButttonState()
        {
            // Downloaded means the edits match what the device holds; any difference marks the
            // axis as having pending changes.
            if (StoredValues.EqualTo(CurrentValues))
            {
                UserControl.DataState = ProgressRadioButtton.State.Downloaded;
            }
            else
            {
                UserControl.DataState = ProgressRadioButtton.State.ChangesPending;
            }

            return UserControl.DataState;
        }

        /// <summary>
        /// Rebuilds the lookup table from the stored values only, not the current edits. The
        /// crosshair therefore follows the curve the device is running.
        /// </summary>
        public void UpdateCurve()
        {
            m_curve.Curvature = m_storedValues.CurvatureForCalculator;
            m_curve.Curve = m_storedValues.Curve;
            m_curve.DeadBand = m_storedValues.DeadbandForCalculator;
            m_curve.SaturationX = m_storedValues.XSaturationForCalculator;
            m_curve.SaturationY = m_storedValues.YSaturationForCalculator;

            // Input and output both span 0..2048, so table indexes and table values share one
            // scale with the raw value conversion below.
            m_curveValues = m_curve.GetResponseCurve(0, AxisControl.CurveLookupArraySize, 0, AxisControl.CurveLookupArraySize);
        }

        /// <summary>
        /// Returns x and y as fractions of 2048. For example, with MaxAxisValue 1022 a raw value of
        /// 511 scales to 1024 before the search.
        /// </summary>
        public void GetCrossHairPositionPercentage(int value, out double x, out double y)
        {
            /*
             * This function returns the values of the response curve based upon the defined bit count 
             * for the axis.
             * we are given rv between 0 and the max axis value, we return the response curve values based
             * on the stored values for the axis.
             * we calculate rvc = (rv / max axis value) * 2^11 (we are using an array of values with 2^11 points in the 
             * response curve).
             * (rvc = raw value converted).
             * we then adjust for nulled values, we do this like so: two consecutive instances of the same value in
             * the array of 2^11 values means that there is a null point where a zero raw value is 
             * between 20 and 27 axis units for example, and all the other points on the axis convert
             * to zero within this range. so in our example the 2^11 array of values will have an instance of 20 
             * recorded in the array twice, with all of the values that are supposed to be 20 being overwritten 
             * by the value further along the axis in the same array of 2^11 values eg: 
             * if the array is 2^3 in size, raw  =   [0, 1, 2, 3, 4, 5, 6, 7], there is a null point at 3, so the
             * axis value would be [0, 1, 2, 3, 3, 4, 5, 6].
             * my algorithm looks for duplicates like this and then calculates the center of the duplicates 
             * (so in the above example this will result in 3.5) and uses this index to look up the
             * position and returns that. so what has occurred really is the conversion of
             * a raw value to the array corresponding value (rv->rvc) then a conversion to a percentage
             * (rvc->rvcp).
             * */

            // calculate the raw value converted
            int axisValue = (int)((double)value / MaxAxisValue * AxisControl.CurveLookupArraySize);

            // start looking from index zero to 2^n - 1 of the array of values, looking for instances of the same
            // value which indicate areas where the axis is nulled.
            int firstIndex = -1;
            // lastIndex stays -1 if the search runs off the end of the table, and is filled in by
            // the clean-up below.
            int lastIndex = -1;
            int i;

            // some of the values may have a reverse curve, make a note of this so that we look through the 
            // array in the correct direction.
            bool isArrayReversed = m_curveValues[0] > m_curveValues[CurveLookupArraySize - 1];

            // After the first match, axisValue is replaced by the table value found. The loop then
            // extends over the run of equal values (a flat, nulled stretch) and stops at the first
            // different value.
            for (i = 0; i < CurveLookupArraySize; i++)
            {
                if (isArrayReversed == true)
                {
                    // curve values are reversed.
                    if (m_curveValues[i] > axisValue)
                    {
                        // keep looking until the value in the curve is equal or less than what we are looking for.
                        continue;
                    }
                    else
                    {
                        // The first matching index pins the value whose duplicates are counted
                        // from here on.
                        if (firstIndex == -1)
                        {
                            // found our result.
                            firstIndex = i;
                            // need to make sure the axis is not nulless, check for values less than our current axis value.
                            axisValue = m_curveValues[i];
                        }
                        else
                        {
                            // Only an exact repeat of the matched value extends the run. Any other
                            // value ends it.
                            if (m_curveValues[i] == axisValue)
                            {
                                // found duplicate, just update the index
                                // these duplicates indicate null points, breaking the seamless linearity
                                // of the response curve.
                                continue;
                            }
                            else
                            {
                                // break out, found our area where there are nulls.
                                lastIndex = i;
                                // lastIndex is the first index past the run, not the last
                                // duplicate, so the midpoint leans one step to the right.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // curve values are normal.
                    if (m_curveValues[i] < axisValue)
                    {
                        // keep looking until the value in the curve is equal or greater than what we are looking for.
                        continue;
                    }
                    else
                    {
                        // Same run search as the reversed branch, with the comparison flipped for
                        // a rising table.
                        if (firstIndex == -1)
                        {
                            // found our result.
                            firstIndex = i;
                            // need to make sure the axis is not nulless, check for values greater than our current axis value.
                            axisValue = m_curveValues[i];
                        }
                        else
                        {
                            if (m_curveValues[i] == axisValue)
                            {
                                // found duplicate, just update the index, these duplicates indicate null points,
                                // breaking the seamless linearity of the response curve. 
                                continue;
                            }
                            else
                            {
                                // break out, found our area where there are nulls.
                                lastIndex = i;
                                // As above, lastIndex points one past the final duplicate.
                                break;
                            }
                        }
                    }
                }
            }

            // some cleaning up of the indexes so that any threshold values that extend to the 
            // beginning or ends of the array have an index.
            if (isArrayReversed == true)
            {
                // the curve is reversed...
                if (firstIndex == -1)
                {
                    // the response curve is below the lowest value of the axis
                    firstIndex = CurveLookupArraySize - 1;
                }

                // Reaching here means the loop ran to the end, so i is 2048 and lastIndex becomes
                // the final index, 2047.
                if (lastIndex == -1)
                {
                    // the response curve is below the lowest value of the axis
                    lastIndex = i - 1;
                }
            }
            else
            {
                // the curve is normal...
                if (firstIndex == -1)
                {
                    // the response curve is below the lowest value of the axis
                    firstIndex = CurveLookupArraySize - 1;
                }

                // As in the reversed branch, this clamps an unterminated run to index 2047.
                if (lastIndex == -1)
                {
                    // the response curve is below the lowest value of the axis
                    lastIndex = i - 1;
                }
            }

            // check to see if the indexes are in the wrong order, for example if they are from a reversed curve.
            if (firstIndex > lastIndex)
            {
                // swap indexes
                int temp = firstIndex;
                firstIndex = lastIndex;
                lastIndex = temp;
            }

            // calculate the central null area's index.
            int difference = lastIndex - firstIndex;
            // Integer midpoint of the run. For example, firstIndex 3 and lastIndex 5 give index 4.
            i = firstIndex + (difference / 2);

            // return our values back.
            x = (double)i / CurveLookupArraySize;
            // y reads the table at the midpoint, so a nulled stretch shows the crosshair at the
            // centre of the flat section.
            y = (double)m_curveValues[i] / CurveLookupArraySize;
        }
    }
}

using System;

using System.Collections.Generic;

using System.Linq;




namespace Belletro.Common.KinematicMath

{
    /// <summary>
    /// Growable-free wrapper around a float array. Constructors that take an array keep that same
    /// array rather than copying it, so later writes through either reference are seen by both.
    /// </summary>
    public class Vector

    {

        /// <summary>
        /// Values hands out this same array, so a caller writing into it changes this vector.
        /// </summary>
        float[] values;

        /// <summary>
        /// Tolerance used by Percentile to treat neighbours as equal and by Interp1 to treat a time
        /// step as zero.
        /// </summary>
        const float precision = 0.0001f;



        public float[] Values

        {

            get { return values; }

            set { values = value; }

        }



        /// <summary>

        /// Creates a new instance of the Vector class.

        /// </summary>



        public Vector()

        {

            values = new float[1];

        }



        /// <summary>

        /// Creates a new instance of the Vector class with input array.

        /// </summary>

		/// <param name="vin"> The values as input array </param>



        public Vector(Array vin)

        {

            // Throws InvalidCastException unless vin is a float[] at run time; no copy is made.
            values = (float[])vin;

        }



        /// <summary>

        /// Creates a new instance of the Vector class with input values.

        /// </summary>

		/// <param name="vin"> The values as input </param>



        public Vector(params float[] vin)

        {

            // new Vector(1f, 2f) builds a fresh array, but passing an existing float[] shares it.
            values = vin;

        }



        /// <summary>

        /// Creates a new instance of the Vector class with input size.

        /// </summary>

		/// <param name="n"> The size (length) of Vector </param>



        public Vector(int n)

        {

            // new Vector(3) picks this int overload and gives three zeros, not a one-element
            // vector holding 3.
            values = new float[n];

        }



        /// <summary>

        /// Return the value with specified index.

        /// </summary>

		/// <param name="index"> The index </param>

        /// <returns> float</returns>



        public float GetValue(int index)

        {

            return values[index];

        }



        /// <summary>

        /// Set the value with specified index and value.

        /// </summary>

		/// <param name="index"> The index </param>

		/// <param name="value"> The value </param>



        public void SetValue(int index, float value)

        {

            values[index] = value;

        }



        /// <summary>

        /// Return the length (size) of Vector.

        /// </summary>

        /// <returns> int</returns>



        public int Length()

        {

            return values.Length;

        }



        /// <summary>

        /// Calculates mean (average) function.

        /// </summary>

		/// <returns> float</returns>



        public float Mean()

        {

            // An empty vector returns 0 instead of NaN. Example: {1, 2, 6} gives 9 / 3 = 3.
            float mean;

            float sumMean = 0;

            int n = values.Length;



            for (int i = 0; i < n; i++)

            {

                sumMean += values[i];

            }



            if (n > 0)

            {

                mean = sumMean / n;

            }

            else

            {

                mean = 0; 

            }



            return mean;

        }



        /// <summary>

        /// Calculates standard deviation function.

        /// </summary>

		/// <returns> float</returns>



        public float StandardDeviation()

        {

            float stdev;

            float sumStdev = 0;



            //calculate mean

            float mean = this.Mean();

            int n = values.Length;



            for (int i = 0; i < n; i++)

            {

                sumStdev += ((values[i] - mean) * (values[i] - mean));

            }



            // Example: {1, 2, 6} has mean 3, squared deviations 4 + 1 + 9 = 14, so sqrt(14 / 2) is
            // about 2.646. Lengths 0 and 1 return 0.
            if (n > 1) //sample std should be calculated for n-1, not for n

            {

                stdev = (float)Math.Sqrt(sumStdev / (n - 1));

            }

            else

            {

                stdev = 0;

            }



            return stdev;

        }



        /// <summary>

        /// Calculates median function.

        /// </summary>

		/// <returns> float</returns>



        public float Median()

        {

            float median;



            // Sorts a copy so the stored sample order is left as it was.
            var values2 = values.ToList();

            values2.Sort();



            // n is half the length. Length 5 gives n = 2, the middle index; length 4 gives n = 2,
            // averaging sorted indices 1 and 2.
            int n = Math.DivRem(values.Length,2, out int remainder);



            if (remainder == 1)

            {

                median = values2[n];

            }

            else

            {

                median = (values2[n - 1] + values2[n]) / 2;

            }



            return median;

        }



        /// <summary>

        /// Calculates percentile function.

        /// </summary>

        /// <param name="percentile">percentile</param>

		/// <returns> float</returns>



        public float Percentile(float percentile)

        {

            int n = values.Length;



            var values2 = values.ToList();

            values2.Sort();



            // p below 1 means the rank falls before the second element. Example: n = 5 at the 5th
            // percentile gives p = 0.25.
            double p = (double)(n * percentile) / 100;



            float prevValue, nextValue;

            

            // dif is a 1-based fractional rank. Example: n = 5 at the 95th percentile gives 0.95 *
            // 4 + 1 = 4.8, so the result lies 0.8 of the way from sorted[3] to sorted[4].
            float dif = (percentile / 100.0f) * (n - 1) + 1;



            if (p >= 1)

            {

                prevValue = values2[(int)Math.Floor(dif) - 1];

                // Math.Min keeps the upper index in range at the 100th percentile, where dif
                // equals n.
                nextValue = values2[Math.Min((int)Math.Floor(dif), n - 1)];

            }

            else

            {

                // This branch reads index 1, so the vector needs at least two elements.
                prevValue = values2[0];

                nextValue = values2[1];

            }



            // When both neighbours are equal within precision, no interpolation is needed.
            if (Math.Abs(prevValue - nextValue) < precision)

            {

                return prevValue;

            }



            float deltaDif = dif - (float)Math.Floor(dif);



            return prevValue + deltaDif * (nextValue - prevValue);

        }



        /// <summary>

        /// Calculates root mean square function.

        /// </summary>

		/// <returns> float</returns>



        public float Rms()

        {

            float sumRMS = 0;

            float rms;



            int n = values.Length;



            for (int i = 0; i < n; i++)

            {

                sumRMS = sumRMS + (values[i] * values[i]);

            }



            if (n > 0)

            {

                // Example: {3, 4} gives sqrt(25 / 2), about 3.536. An empty vector returns 0.
                rms = (float)Math.Sqrt(sumRMS / n);

            }

            else

            {

                rms = 0;

            }

            return rms;

        }



        /// <summary>

        /// Calculates inproduct function.

        /// </summary>

        /// <param name="y">vector y</param>

        /// <returns> float</returns>



        public float InProduct(Vector y)

        {

            float product = 0;

            int n = values.Length;



            // Lengths must match exactly; a shorter vector is not zero-padded here.
            if (n != y.values.Length)

            {

                throw new Exception("InProduct: inputs X and Y must have the same number of elements");

            }



            for (int i = 0; i < n; i++)

            {

                product += values[i] * y.values[i];

            }



            return product;

        }



        /// <summary>

        /// Returns the last samples with input.

        /// </summary>

        /// <param name="nrOfLastSamples">number of last samples</param>

        /// <returns> Vector</returns>



        public Vector TakeLastSamples(int nrOfLastSamples)

        {

            if (nrOfLastSamples < 1)

            {

                throw new Exception("nrSamples should be bigger than 1");

            }



            // A request above the length is clamped to the whole vector. Example: length 5 with 3
            // requested copies indices 2, 3 and 4.
            int n = values.Length;



            if (n < nrOfLastSamples)

            {

                nrOfLastSamples = n;

            }



            Vector lastSamples = new Vector(nrOfLastSamples);



            for (int i = 0; i < nrOfLastSamples; i++)

            {

                lastSamples.values[i] = values[i + n - nrOfLastSamples];

            }



            return lastSamples;



        }



        /// <summary>

        /// Returns the first samples with input.

        /// </summary>

        /// <param name="nrOfFirstSamples">number of first samples</param>

        /// <returns> Vector</returns>



        public Vector TakeFirstSamples(int nrOfFirstSamples)

        {

            if (nrOfFirstSamples < 1)

            {

                throw new Exception("nrSamples should be bigger than 1");

            }



            int n = values.Length;



            if (n < nrOfFirstSamples)

            {

                nrOfFirstSamples = n;

            }



            Vector firstSamples = new Vector(nrOfFirstSamples);



            for (int i = 0; i < nrOfFirstSamples; i++)

            {

                firstSamples.values[i] = values[i];

            }



            return firstSamples;

        }



        /// <summary>

        /// Calculates maximum value with output index of this maximum.

        /// </summary>

        /// <param name="max">get the maximum value</param>

        /// <param name="index">get the index of the maximum value</param>



        public void FindMax(out float max, out int index)

        {

            // Needs at least one element, or this index throws. The strict > keeps the first index
            // when values tie.
            max = this.values[0];

            index = 0;

            int n = values.Length;



            for (int i = 0; i < n; i++)

            {

                if (this.values[i] > max)

                {

                    max = this.values[i];

                    index = i;

                }

            }

        }



        /// <summary>

        /// Calculates minimum value with output index of this minimum.

        /// </summary>

        /// <param name="min">get the minimum value</param>

        /// <param name="index">get the index of the minimum value</param>



        public void FindMin(out float min, out int index)

        {

            // Needs at least one element. The strict < keeps the first index when values tie.
            min = this.values[0];

            index = 0;

            int n = values.Length;



            for (int i = 0; i < n; i++)

            {

                if (this.values[i] < min)

                {

                    min = this.values[i];

                    index = i;

                }

            }

        }



        /// <summary>

        /// Calculates the difference (distance) between maximum and minimum.

        /// </summary>

		/// <returns> float</returns>



        public float PeakToPeak()

        {

            float max, min;



            this.FindMax(out max, out int indexMax);

            this.FindMin(out min, out int indexMin);



            return max - min;

        }



        /// <summary>

        /// Calculates the range from 5th and 95th percentiles.

        /// </summary>

		/// <returns> float</returns>



        public float Range90()

        {

            // Each Percentile call sorts its own copy, so this sorts twice.
            return this.Percentile(95) - this.Percentile(5);

        }



        /// <summary>

        /// Calculates cross correlation between two vectors.

        /// </summary>

        /// <param name="y">Second vector</param> 

        /// <param name="r">Array of the correlation values c(k) for k lags</param> 

        /// <param name="lags">The lags (t') must satisfy -M <= t' <= M</param>



        public void Xcorr(Vector y, out float[] r, out int[] lags)

        {

            // The shorter input is zero-padded to the longer length s. Lags run from -m to m, so s
            // = 3 gives lags -2 to 2 and five results.
            int s = Math.Max(values.Length, y.values.Length);

            int m = s - 1;



            if (s == 1)

            {

                r = new float[1] { 0 };

                lags = new int[1] { 0 };

                return;

            }



            r = new float[2 * m + 1];

            lags = new int[2 * m + 1];



            var valuesList = values.ToList();

            var yValuesList = y.values.ToList();



            while (yValuesList.Count < s)

            {

                yValuesList.Add(0);

            }



            while (valuesList.Count < s)

            {

                valuesList.Add(0);

            }



            float[] valuesArray = valuesList.ToArray();

            float[] yValuesArray = yValuesList.ToArray();



            for (int i = 0; i <= (2 * m); i++)

            {

                lags[i] = -m + i;

            }



            Vector firstVector = new Vector(valuesArray);

            Vector secondVector = new Vector(yValuesArray);



            r[m] = firstVector.InProduct(secondVector);



            // r[m + i] sums x[j + i] * y[j], and r[m - i] sums x[j] * y[j + i], over the
            // overlapping s - i samples. At i = 0 both write r[m] with the full inner product.
            for (int i = 0; i < s; i++)

            {

                Vector tempFirst = firstVector.TakeLastSamples(s - i);

                Vector tempSecond = secondVector.TakeLastSamples(s - i);

                Vector tempFirst2 = firstVector.TakeFirstSamples(s - i);

                Vector tempSecond2 = secondVector.TakeFirstSamples(s - i);



                r[m + i] = tempFirst.InProduct(tempSecond2);

                r[m - i] = tempFirst2.InProduct(tempSecond);

            }



        }



        /// <summary>

        /// Returns the lag of the sample where the peak correlation is found

        /// </summary>

        /// <param name="y">Second vector</param> 

		/// <returns> int</returns>



        public int FindSyncSample(Vector y)

        {

            // Ranks correlations by magnitude, so a strong negative correlation can win. Ties
            // resolve to the lowest index, which is the most negative lag.
            this.Xcorr(y, out float[] r, out int[] lags);

            

            Vector absRTemp = new Vector(r.Length);



            for (int i = 0; i < r.Length; i++)

            {

                absRTemp.values[i] = Math.Abs(r[i]);

            }



            absRTemp.FindMax(out float max, out int index);



            return lags[index];

        }



        /// <summary>

        /// Measures the zero crossing behavior.

        /// </summary>

        /// <param name="band">band</param>

		/// <returns> int</returns>



        public int ZeroCrossings(float band)

        {

            int zeroCrossings = 0;

            int n = values.Length;

            bool withinBand = false;

            bool trigger = false;



            // A sign change arms trigger, and a sample that is exactly zero counts on either side.
            // The crossing is counted once a later sample leaves the band. It is also counted if
            // the signal had left the band earlier and is now back inside it.
            for (int i = 1; i < n; i++)

            {

                if (values[i - 1] >= 0 && values[i] < 0) 

                {

                    trigger = true;

                }



                if (values[i - 1] <= 0 && values[i] > 0)

                {

                    trigger = true;

                }



                if (Math.Abs(values[i]) > band)

                {

                    withinBand = true;

                }



                // Single & evaluates both operands; with bool operands the result is the same as
                // &&.
                if (Math.Abs(values[i]) > band & trigger) //absolute value

                {

                    zeroCrossings++;

                    trigger = false;

                }



                if (Math.Abs(values[i]) < band & trigger & withinBand) //"&" = evaluate both conditions

                {

                    zeroCrossings++;

                    trigger = false;

                    withinBand = false;

                }

            }



            return zeroCrossings;

        }



        /// <summary>

        /// Measures the zero crossing behavior.

        /// </summary>

		/// <returns> int</returns>



        public int ZeroCrossings()

        {

            return this.ZeroCrossings(0);

        }



        /// <summary>

        /// Measures the low pass filter 1 behavior (1st order butterworth).

        /// </summary>

        /// <param name="cutOffFrequency">first input</param>

        /// <param name="sampleFrequency">second input</param>

		/// <returns> Vector</returns>



        public Vector LowPassFilter1(float cutOffFrequency, float sampleFrequency)

        {

            int n = values.Length;

            Vector yFiltered = new Vector(n);



            // Clamps the cutoff to half the sample rate.
            if (2 * cutOffFrequency > sampleFrequency)

            {

                cutOffFrequency = sampleFrequency / 2;

            }



            // Example: cutoff 10 at 100 Hz gives tan(pi / 10) = 0.3249, so denB is about 0.2452
            // and denA about -0.5095. The DC gain 2 * denB / (1 + denA) is then about 1.
            double tanArg = (2 * Math.PI * cutOffFrequency) / (sampleFrequency * 2);

            double tan = Math.Tan(tanArg);

            double den = 1 + tan;

            float denB = (float)(tan / den);

            float denA = (float)(-(1 - tan) / den);



            // Reads values[0], so the vector must hold at least one sample.
            yFiltered.values[0] = (1 - denB) * this.values[0];



            for (int i = 1; i < n; i++)

            {

                yFiltered.values[i] = (denB * this.values[i]) + (denB * this.values[i - 1]) - (denA * yFiltered.values[i - 1]);

            }



            return yFiltered;

        }



        /// <summary>

        /// Measures the low pass filter 2 behavior (2 order butterworth).

        /// </summary>

        /// <param name="cutOffFrequency">first input</param>

        /// <param name="sampleFrequency">second input</param>

		/// <returns> Vector</returns>



        public Vector LowPassFilter2(float cutOffFrequency, float sampleFrequency)

        {

            int n = values.Length;



            // The returned vector shares this vector's array rather than a copy.
            if (n < 2) { return new Vector(this.values); }



            Vector yFiltered = new Vector(n);



            if (2 * cutOffFrequency > sampleFrequency)

            {

                cutOffFrequency = sampleFrequency / 2;

            }



            // Example: cutoff 10 at 100 Hz gives wa = 1 / tan(pi / 10), about 3.078, and den = 1 /
            // (1 + 4.353 + 9.472), about 0.0675.
            float wa = 1 / (float)Math.Tan(Math.PI * cutOffFrequency / sampleFrequency);

            float den = 1 / (1 + (float)Math.Sqrt(2) * wa + (wa * wa));



            float denB1 = 2 * den;

            float denB2 = den;



            float denA1 = 2 * (1 - wa * wa) * den;

            float denA2 = (1 - (float)Math.Sqrt(2) * wa + wa * wa) * den;



            yFiltered.values[0] = den * values[0];

            yFiltered.values[1] = den * values[1] + denB1 * values[0] - denA1 * yFiltered.values[0];



            for (int i = 2; i < n; i++)

            {

                yFiltered.values[i] = den * values[i] + denB1 * values[i - 1] + denB2 *

                    values[i - 2] - denA1 * yFiltered.values[i - 1] - denA2 * yFiltered.values[i - 2];

            }



            return yFiltered;

        }



        /// <summary>

        /// Measures the Hampel filter behavior.

        /// </summary>

        /// <param name="time">time</param>

		/// <returns> Vector</returns>



        public Vector Hampel(Vector time)

        {

            int n = time.values.Length;



            if (n != this.values.Length)

            {

                throw new Exception("Hampel: inputs X and Y must have the same number of elements");

            }



            // Clones the array so the input samples stay unchanged.
            Vector yFiltered = new Vector((float[])this.values.Clone());

            var timetemp = time.values.ToList();

            // The sorted copy is used only to find the typical time spacing. Example: samples 10
            // ms apart give dx = 30 ms, a window of up to seven samples.
            timetemp.Sort();



            // Needs at least two time points so delT is not empty.
            Vector delT = new Vector(n - 1);

			

			for (int i = 0; i < n - 1; i++)

            {

                delT.values[i] = timetemp[i + 1] - timetemp[i];

            }



            float dx = 3 * delT.Median();

            Vector y0 = new Vector(n);

            Vector s0 = new Vector(n);



            var outliers = new List<int>();

			

			// Windows always read the unfiltered samples, so an outlier's replacement never feeds
			// a later window.
			for (int i = 0; i < n; i++)

            {

                LocalWindow(time, this, dx, i, out float localy0, out float locals0);

                y0.values[i] = localy0;

                s0.values[i] = locals0;



                //outlier

                if (Math.Abs(this.values[i] - localy0) > 3 * locals0)

                {

                    outliers.Add(i);

                }

            }



            // Each flagged sample takes its window's median value.
            foreach (int idx in outliers)

            {

				yFiltered.values[idx] = y0.values[idx];

            }



            return yFiltered;

        }



        /// <summary>
        /// Selects samples by time value, not by position, so the time vector need not be sorted.
        /// The window always contains j itself, so the selection is never empty.
        /// </summary>
        private static void LocalWindow(Vector x, Vector y, float dx, int j, out float y0, out float s0)

        {

            List<int> sel = new List<int>();

            for (int i = 0; i < x.values.Length; i++)

            {

                if (x.values[j] - dx <= x.values[i] && x.values[i] <= x.values[j] + dx)

                {

                    sel.Add(i);

                }

            }



            Vector selyvalue = new Vector(sel.Count);



            for (int i = 0; i < sel.Count; i++)

            {

                selyvalue.values[i] = y.values[sel[i]];

            }



            y0 = selyvalue.Median();



            Vector sy0selyvalue = new Vector(sel.Count);



            for (int i = 0; i < sel.Count; i++)

            {

                sy0selyvalue.values[i] = Math.Abs(selyvalue.values[i] - y0);

            }



            // 1.4826 scales the median absolute deviation to match a standard deviation for
            // normally distributed data.
            s0 = 1.4826f * sy0selyvalue.Median();

        }



        /// <summary>

        /// Measures the interpolation behavior (as the MatLab function "Interp1 (X,Y,Xq)").

        /// </summary>

        /// <param name="time">time</param>

        /// <param name="newTime">newTime</param>

		/// <returns> Vector</returns>



        public Vector Interp1(Vector time, Vector newTime)

        {

            Vector interpSample = new Vector(newTime.Length());

            List<float> timeSteps = new List<float>();

            List<float> valueSteps = new List<float>();

            List<float> slopes = new List<float>();

            List<float> intercepts = new List<float>();



            int nSamples = time.Length();

            timeSteps.Capacity = nSamples;

            valueSteps.Capacity = nSamples;

            slopes.Capacity = nSamples;

            intercepts.Capacity = nSamples;



            // Each segment is stored as a line, slope * t + intercept. The last point reuses the
            // previous segment, so it needs at least two samples.
            for (int i = 0; i < nSamples; i++)

            {

                if (i < (nSamples - 1))

                {

                    timeSteps.Add(time.values[i + 1] - time.values[i]);

                    valueSteps.Add(values[i + 1] - values[i]);



                    // A time step shorter than precision gets slope 0, which avoids dividing by
                    // zero.
                    if (Math.Abs(timeSteps[i]) < precision)

                    {

                        slopes.Add(0);

                    }

                    else

                    {

                        slopes.Add(valueSteps[i] / timeSteps[i]);

                    }



                    intercepts.Add(values[i] - time.values[i] * slopes[i]);  

                }

                else

                {

                    timeSteps.Add(timeSteps[i - 1]);

                    valueSteps.Add(valueSteps[i - 1]);

                    slopes.Add(slopes[i - 1]);

                    intercepts.Add(intercepts[i - 1]);

                }



            }



            for (int i = 0; i < newTime.Length(); i++)

            {

                // Queries earlier than every time point get -1, which is clamped to 0 and
                // extrapolated along the first segment. Example: times {0, 1, 2} and values {0,
                // 10, 30} at 1.5 use slope 20 and intercept -10, giving 20.
                int indx = Math.Max(time.FindNearestNeighbourIndex(newTime.values[i]), 0);

                interpSample.values[i] = slopes[indx] * newTime.values[i] + intercepts[indx];

            }



            return interpSample; 

        }



        /// <summary>

        /// Find the nearest neighbour actual index (as the MatLab function "find(value - Vector)").

        /// </summary>

        /// <param name="value">value</param>

		/// <returns> int</returns>



        private int FindNearestNeighbourIndex(float value)

        {

            // Returns the first index holding the largest time at or below value, or -1 if every
            // time is greater. Sorting is not required.
            float smallestDistance = float.MaxValue;

            int indx = -1;

			

            for (int i = 0; i < this.Length(); i++)

            {

                var distance = value - this.values[i];



                if (distance >= 0)

                {

                    if (distance < smallestDistance)

                    {

                        smallestDistance = distance;

                        indx = i;

                    }

                }

            }



            return indx;

        }



        /// <summary>

        /// Measures the xy convex hull behavior

        /// </summary>

        /// <param name="y">input Y</param>

        /// <returns> List of Points</returns>



        public List<Point> ConvexHull2(Vector y)

        {

            if (this.values.Length != y.Length())

            {

                throw new Exception("Error in ConvexHull2: vector size x should match vector size y");

            }



            List<Point> points = new List<Point>();



            // Points are paired by index; the hull is computed by MathOperations.ConvexHull2.
            for(int i = 0; i < this.values.Length; i++)

            {

                Point point = new Point(this.values[i], y.values[i]);

                points.Add(point);

            }



            return MathOperations.ConvexHull2(points);        

        }

    }

}

/*
 * Designs a real low-pass FIR filter by the Parks-McClellan method and searches for the lowest
 * order whose response meets the ripple limits. CreateFilter and Generate load a specification
 * through Initializer, run Design, and then read FirCoefficiencies or ErrorMessage. Design
 * estimates a starting order with FirPmOrd and remlpord, then calls Remez.remez repeatedly and
 * checks each result with CheckPolynomial and Verify. The order grows by NEXTFACTOR until a design
 * passes, then bisects between the last failing order and the lowest passing one.
 */
using System;

namespace SignalStudio.Engine
{
    public class ParksMcClellanLowPassFilterDesigner
    {
        /// <summary>
        /// Hard ceiling on the orders Design will try, applied even when the caller asks for more.
        /// </summary>
        private const int PMMAXORDER = 2048;
        /// <summary>
        /// Growth factor for the next trial order while no design has passed yet.
        /// </summary>
        private const double NEXTFACTOR = 1.25;

        private double m_dPassRipple;
        private double m_dStopRipple;
        private double m_dPassFreq;
        private double m_dStopFreq;
        private double m_dSampleRate;
        private int m_iMaximumOrder;

        /// <summary>
        /// When true, orders are kept even and taps at even offsets of 2 or more from the centre
        /// are zeroed; the constructor sets it to false.
        /// </summary>
        private bool m_bHalfBand;

        /// <summary>
        /// Loss in dB applied to the final coefficients; with the constructor's value of 0 the
        /// scale factor is 1.
        /// </summary>
        private double m_dLoss;

        /// <summary>
        /// Holds the last verified design, or a best-effort one after the search stops at the order
        /// limit; null until Design stores something.
        /// </summary>
        private double[] m_cpHofz;

        /// <summary>
        /// Design appends to this text and Initializer does not reset it, so a reused instance
        /// keeps messages from earlier runs.
        /// </summary>
        private string m_PcsMessage;

        public static ComplexFilter CreateFilter(double passFrequency,double stopFrequency,double passRipple, double stopRipple,double fs, int maximumOrder, bool bSmooth)
        {
            ComplexFilter filter;
            var pmGenerator = new ParksMcClellanLowPassFilterDesigner();
            pmGenerator.Initializer(passFrequency, stopFrequency, passRipple, stopRipple, fs, maximumOrder);
            // Design can also throw directly when Remez fails; that exception propagates from
            // here, unlike in Generate.
            var success = pmGenerator.Design();
            if (!success)
            {
                throw new InvalidOperationException(pmGenerator.ErrorMessage);
            }

            if (bSmooth)
            {
                filter = new WrappedFilter(pmGenerator.FirCoefficiencies);
            }
            else
            {
                filter = new UnDelayedFilter(pmGenerator.FirCoefficiencies);
            }

            return filter;
        }


        /// <summary>
        /// generate filter coefficients.
        /// </summary>
        public static double[] Generate(double passFrequency, double stopFrequency, double passRipple, double stopRipple, double sampleRate, int maximumOrder)
        {
            var pmGenerator = new ParksMcClellanLowPassFilterDesigner();
            pmGenerator.Initializer(passFrequency, stopFrequency, passRipple, stopRipple, sampleRate, maximumOrder);
            try
            {
                var success = pmGenerator.Design();
                if (!success)
                {
                    throw new InvalidOperationException(pmGenerator.ErrorMessage);
                }
            }
            catch
            {
                // Each failure, whether a false result or an exception from Design, is rethrown
                // with the accumulated ErrorMessage appended, and the original exception is not
                // kept as the inner exception.
                throw new Exception("Fail to generate ParksMcClellan filter. Please modify your filter specification. " + pmGenerator.ErrorMessage);
            }

            return pmGenerator.FirCoefficiencies;
        }

        /// <summary>
        /// constructor.
        /// </summary>
        public ParksMcClellanLowPassFilterDesigner()
        {
            // The defaults describe a 1 dB passband up to 1 MHz and 50 dB attenuation from 1.5 MHz
            // at 5 MHz sampling; Initializer replaces all of them except the half-band flag and
            // the loss.
            m_dPassRipple = 1;
            m_dStopRipple = 50;
            m_dPassFreq = 1e+6;
            m_dStopFreq = 1.5e+6;
            m_dSampleRate = 5e+6;
            m_iMaximumOrder = 300;
            m_bHalfBand = false;
            m_dLoss = 0;
            m_PcsMessage = string.Empty;
        }

        public double[] FirCoefficiencies
        {
            get { return m_cpHofz; }
            set { m_cpHofz = value; }
        }

        public string ErrorMessage
        {
            get { return m_PcsMessage; }
            set { m_PcsMessage = value; }
        }

        /// <summary>
        /// Initialize filter
        /// </summary>
        public void Initializer(double passFreq, double stopFreq, double passRipple, double stopRipple, double sampleRate, int maxOrder)
        {
            m_dPassRipple = passRipple;
            m_dStopRipple = stopRipple;
            m_dPassFreq = passFreq;
            m_dStopFreq = stopFreq;
            m_dSampleRate = sampleRate;
            m_iMaximumOrder = maxOrder;
        }

        public bool Design()
        {
            int iBands = 2;
            double[] dBands = new double[2 * iBands];
            double[] dEdges = new double[2 * iBands];
            double[] dDesired = new double[iBands];
            double[] dWeights = new double[iBands];

            // Converts the dB ripples to linear deviations, e.g. a 1 dB passband gives 1 -
            // 10^(-0.05) ≈ 0.109 and a 50 dB stopband gives 10^(-2.5) ≈ 0.00316, so dWp ≈ 34.5.
            double dtemp = 1 - Math.Pow(10, -m_dPassRipple / 20);
            double dstop = Math.Pow(10, -m_dStopRipple / 20);
            double dWp = dtemp / dstop;
            int i;

            dBands[0] = 1;
            dBands[1] = 0;
            dBands[2] = 0;
            dBands[3] = 0;
            // Band edges are normalised to the sample rate, so 0.5 marks half the sample rate;
            // with the defaults the passband ends at 0.2 and the stopband starts at 0.3.
            dEdges[0] = 0;
            dEdges[1] = m_dPassFreq / m_dSampleRate;
            dEdges[2] = m_dStopFreq / m_dSampleRate;
            dEdges[3] = 0.5;
            dDesired[0] = 1;
            dDesired[1] = dWp;
            dWeights[0] = dtemp;
            dWeights[1] = dstop;
            // The estimate takes the linear deviations as its devs argument and always comes back
            // odd.
            int iOrder = FirPmOrd(dEdges, iBands, dBands, dWeights);

            if (iOrder <= 0)
            {
                iOrder = 1;
            }

            if (m_bHalfBand && iOrder % 2 == 1)
            {
                iOrder++;
            }

            int iMinimalOrder = iOrder;
            int iMaximumOrder = m_iMaximumOrder;
            // The caller's limit is capped at PMMAXORDER, but m_iMaximumOrder keeps the requested
            // value so the messages below can report it.
            if (iMaximumOrder > PMMAXORDER)
            {
                iMaximumOrder = PMMAXORDER;
            }

            if (m_bHalfBand)
            {
                if (iMaximumOrder % 2 == 1)
                {
                    iMaximumOrder--;
                    if (iMaximumOrder < 2)
                    {
                        iMaximumOrder = 2;
                    }
                }
            }

            // An estimate above the limit is replaced by the limit, so the first trial never
            // exceeds iMaximumOrder.
            if (iMinimalOrder >= iMaximumOrder)
            {
                iMinimalOrder = iMaximumOrder;
            }

            bool bFound = false;
            // iVerifiedOrder is the lowest order that has passed so far (0 for none), and
            // iFailedOrder is the last order that failed; the loop narrows the gap between them.
            int iVerifiedOrder = 0;
            int iFailedOrder = 0;
            while (!bFound)
            {
                // The tap count is always odd: an even trial order N uses N+1 taps and an odd
                // order uses N taps, so both 40 and 41 give 41 taps.
                int iOrder1 = iMinimalOrder % 2 == 1 ? iMinimalOrder : iMinimalOrder + 1;
                bool bPolynomialOK = false;
                bool bVerified = false;
                double[] dH = new double[iOrder1];

                try
                {
                    Remez.remez(dH, iOrder1, iBands, dEdges, dBands, dDesired, 1);
                }
                catch(InvalidOperationException ex)
                {
                    // Remez failures surface as a general Exception, which CreateFilter passes on
                    // and Generate wraps again.
                    throw new Exception("Fail to generate Parks-McClellan lowpass filter. " + ex.Message);
                }

                if (m_bHalfBand)
                {
                    // h[N-1-2k] == 0, 2<=k<=N/2
                    if (iMinimalOrder % 2 == 0)
                    {
                        throw new ArgumentException("Order should be even!");
                    }

                    // ii is the centre index; taps at ii±2, ii±4 and so on down to index 0 are
                    // zeroed, which leaves the centre and the odd offsets.
                    int ii = iMinimalOrder / 2;
                    for (int iII = 2; ii - iII >= 0; iII += 2)
                    {
                        dH[ii - iII] = 0;
                        dH[ii + iII] = 0;
                    }
                }

                // Coefficients containing NaN skip the response check and count as a failed order.
                bPolynomialOK = CheckPolynomial(dH);
                if (bPolynomialOK)
                {
                    bVerified = Verify(dH);
                }

                if (bVerified)
                {
                    iVerifiedOrder = iMinimalOrder;
                    m_cpHofz = dH;
                    // A passing order that is not above the last failure leaves no gap to bisect,
                    // so the design is abandoned with an error even though coefficients were
                    // stored.
                    if (iVerifiedOrder <= iFailedOrder)
                    {
                        this.m_PcsMessage += "Fail to compute proper filter order.\r\n";
                        return false;
                    }

                    // Bisects toward the failure, e.g. verified 51 and failed 41 gives 46 next;
                    // the loop ends when the midpoint lands on a bound, as 42 and 41 give 41.
                    iMinimalOrder = (iVerifiedOrder + iFailedOrder) / 2;
                    if (m_bHalfBand && iMinimalOrder % 2 == 1)
                    {
                        iMinimalOrder++;
                    }

                    if (iMinimalOrder >= iVerifiedOrder ||
                        iMinimalOrder <= iFailedOrder)
                    {
                        bFound = true;
                    }
                }
                else
                {
                    // Once a passing order is known, a failure raises the lower bound and bisects
                    // the same way; until then the order keeps growing.
                    iFailedOrder = iMinimalOrder;
                    if (iVerifiedOrder > 0)
                    {
                        if (iVerifiedOrder <= iFailedOrder)
                        {
                            this.m_PcsMessage += "Fail to compute proper filter order.\r\n";
                            return false;
                        }

                        iMinimalOrder = (iVerifiedOrder + iFailedOrder) / 2;
                        if (m_bHalfBand && iMinimalOrder % 2 == 1)
                        {
                            iMinimalOrder++;
                        }

                        if (iMinimalOrder >= iVerifiedOrder ||
                            iMinimalOrder <= iFailedOrder)
                        {
                            bFound = true;
                        }
                    }
                    else if (iVerifiedOrder == 0)
                    {
                        // No order has passed and the limit is reached: a NaN-free result is kept
                        // as a best effort with a warning and Design returns true, while a NaN
                        // result makes Design return false.
                        if (iMinimalOrder >= iMaximumOrder)
                        {
                            bFound = true;
                            if (bPolynomialOK)
                            {
                                m_cpHofz = dH;
                                this.m_PcsMessage += "Warning: ";
                            }

                            this.m_PcsMessage += "Filter design process stopped at order " + iMinimalOrder;

                            if (m_iMaximumOrder > PMMAXORDER)
                            {
                                this.m_PcsMessage += " Maximum Order exceeded the pre-defined limit " + PMMAXORDER + ". ";
                            }
                            else if (iMaximumOrder != m_iMaximumOrder && m_bHalfBand)
                            {
                                this.m_PcsMessage +=
                                    "Maximum Order is " + m_iMaximumOrder +
                                    ", but halfband lowpass filter requires even order. ";
                            }
                            else
                            {
                                this.m_PcsMessage += " Maximum Order ";
                            }

                            if (bPolynomialOK)
                            {
                                this.m_PcsMessage += "The resulting response does not meet the specification. ";
                            }
                            else
                            {
                                this.m_PcsMessage += "Filter design process failed to compute valid coefficients. ";
                            }

                            // The estimated order is suggested only when it lies between the
                            // caller's limit and PMMAXORDER, since only then could raising the
                            // limit reach it.
                            if (iOrder > m_iMaximumOrder && iOrder <= PMMAXORDER)
                            {
                                this.m_PcsMessage += "The estimated order that could meet the specification is " + iOrder + ". Increase Maximum Order close to or larger than " + iOrder + " to allow larger filter order and longer design time.\r\n";
                            }
                            else if (m_iMaximumOrder < PMMAXORDER)
                            {
                                this.m_PcsMessage += "Increase Maximum Order to allow larger filter order and longer design time.\r\n";
                            }
                            else
                            {
                                this.m_PcsMessage += "\r\n";
                            }

                            if (!bPolynomialOK)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Grows the trial order by a quarter, e.g. 41 becomes 51; orders where
                            // truncation changes nothing, such as 1 or 3, step up by one, and the
                            // result is capped at the limit.
                            iMinimalOrder = (int)(iFailedOrder * NEXTFACTOR);
                            if (iMinimalOrder == iFailedOrder)
                            {
                                iMinimalOrder++;
                            }

                            if (m_bHalfBand && iMinimalOrder % 2 == 1)
                            {
                                iMinimalOrder++;
                            }

                            if (iMinimalOrder > iMaximumOrder)
                            {
                                iMinimalOrder = iMaximumOrder;
                            }
                        }
                    }
                }
            }

            /*convert tothe dB loss*/
            double dK = Math.Pow(10, -0.05 * m_dLoss);

            // With m_dLoss at 0 the factor dK is 1, so this loop leaves the coefficients
            // unchanged; a positive loss in dB would scale every tap down.
            for (i = 0; i < m_cpHofz.Length; i++)
            {
                m_cpHofz[i] *= dK;
            }

            return true;
        }

        /// <summary>
        /// For two bands the single transition between freq[1] and freq[2] sets the order;
        /// otherwise the largest estimate over the transitions on either side of each interior band
        /// is used.
        /// </summary>
        private int FirPmOrd(double[] freq, int nbands, double[] mags, double[] devs)
        {
            int order, i;
            double t;
            int edgeLen = 2 * (nbands - 1);
            double[] edge, edge1;
            double temp1, temp2;
            edge = new double[edgeLen / 2];
            edge1 = new double[edgeLen / 2];
            for (i = 0; i < edgeLen / 2; i++)
            {
                edge[i] = freq[2 * i + 1];
                edge1[i] = freq[2 * i + 1 + 1];
            }

            if (nbands == 2)
            {
                t = remlpord(edge[0], edge1[0], devs[0], devs[1]);
            }
            else
            {
                t = 0;
                for (i = 1; i < nbands - 1; i++)
                {
                    temp1 = remlpord(edge[i - 1], edge1[i - 1], devs[i], devs[i - 1]);
                    temp2 = remlpord(edge[i], edge1[i], devs[i], devs[i + 1]);
                    t = t > temp1 ? t : temp1;
                    t = t > temp2 ? t : temp2;
                }
            }

            // Turns the estimate into ceiling(t) - 1 and then makes it odd, e.g. t = 40.3 gives 41
            // - 1 = 40, then 41.
            order = (int)(System.Math.Ceiling(t) + 0.5) - 1;
            if (order % 2 == 0)
            {
                order++;
            }

            return order;
        }


        /// <summary>
        /// Returns the value FirPmOrd turns into an order: a quadratic in the base-10 logs of both
        /// deviations divided by the transition width, minus a term proportional to the width, plus
        /// one, so narrower transitions give larger values.
        /// </summary>
        private double remlpord(double freq1, double freq2, double delta1, double delta2)
        {
            double[,] xi = { { -0.4278, -0.4761, 0.0 }, { -0.5941, 0.07114, 0.0 }, { -0.00266, 0.005309, 0.0 } };
            double[] eta = { 11.01217, 0.51244 };
            double l1 = Math.Log10(delta1);
            double l2 = Math.Log10(delta2);
            double[] p1 = { 1.0, l1, l1 * l1 };
            double[] p2 = { 1.0, l2, l2 * l2 };
            double e1 = eta[0] + (l1 - l2) * eta[1];
            // The width is taken as an absolute value, so the two edges may be passed in either
            // order.
            double e2 = freq2 - freq1 >= 0 ? freq2 - freq1 : freq1 - freq2;
            double temp = 0;
            double[] d = new double[3];
            int i, j;
            for (i = 0; i < 3; i++)
            {
                d[i] = 0;
                for (j = 0; j < 3; j++)
                {
                    d[i] += p1[j] * xi[j, i];
                }
            }

            for (i = 0; i < 3; i++)
            {
                temp += d[i] * p2[i];
            }

            return temp / e2 - e1 * e2 + 1.0;
        }

        private bool CheckPolynomial(double[] h)
        {
            int i, len = h.Length;
            for (i = 0; i < len; i++)
            {
                if (double.IsNaN(h[i]))
                {
                    return false;
                }
            }
            return true;
        }


        private bool Verify(double[] cpH)
        {
            int iCoefficients = cpH.Length;
            // For 101 coefficients, ceiling(log10 101) is 3, which gives 8, and the 4096 floor
            // then raises it; that floor sets the frequency resolution of the check.
            int iFFTLength = (int)Math.Pow(2, (int)Math.Ceiling(Math.Log10(iCoefficients)));
            if (iFFTLength < 4096)
            {
                iFFTLength = 4096;
            }

            Complex[] cpData = new Complex[iFFTLength];
            int i;
            for (i = 0; i < iCoefficients; i++)
            {
                cpData[i] = new Complex(cpH[i], 0);
            }

            for (i = iCoefficients; i < iFFTLength; i++)
            {
                cpData[i] = new Complex(0, 0);
            }

            cpData = CalculateDFT(cpData);
            int iMaxN = iFFTLength / 2;
            // Bin indexes come from the normalised edges, e.g. 0.2 × 4096 = 819.2 truncates to 819
            // for the last passband bin and 0.3 × 4096 = 1228.8 rounds up to 1229 for the first
            // stopband bin, so each check stays inside its band.
            int iPassEndIndex = (int)(m_dPassFreq / m_dSampleRate * iFFTLength);
            int iStopIndex = Convert.ToInt32(Math.Ceiling(m_dStopFreq / m_dSampleRate * iFFTLength));
            // With a 1 dB pass ripple the passband magnitude must stay between about 0.891 and
            // 1.122, and with 50 dB the stopband magnitude must stay below about 0.00316.
            double dplus = Math.Pow(10, 0.05 * m_dPassRipple);
            double dminus = Math.Pow(10, -0.05 * m_dPassRipple);
            double dStopRip = Math.Pow(10, -0.05 * m_dStopRipple);
            double temp = 0;
            for (i = 0; i <= iPassEndIndex; i++)
            {
                temp = Math.Sqrt(cpData[i].Real * cpData[i].Real + cpData[i].Imaginary * cpData[i].Imaginary);
                if (temp > dplus || temp < dminus)
                {
                    return false;
                }
            }

            for (i = iStopIndex; i <= iMaxN; i++)
            {
                temp = Math.Sqrt(cpData[i].Real * cpData[i].Real + cpData[i].Imaginary * cpData[i].Imaginary);
                if (temp > dStopRip)
                {
                    return false;
                }
            }

            // Transition bins only need to stay below the passband upper bound.
            for (i = iPassEndIndex + 1; i < iStopIndex; i++)
            {
                temp = Math.Sqrt(cpData[i].Real * cpData[i].Real + cpData[i].Imaginary * cpData[i].Imaginary);
                if (temp > dplus)
                {
                    return false;
                }
            }

            return true;
        }

        private SignalStudio.Complex[] CalculateDFT(SignalStudio.Complex[] cxaData)
        {
            int N = cxaData.Length;
            SignalStudio.Complex[] cxaResult = new SignalStudio.Complex[N];
            Dft dft = new Dft();
            dft.ForwardDFT(cxaData, cxaResult, N);
            return cxaResult;
        }

    }
}

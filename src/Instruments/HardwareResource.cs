using System;
using System.Linq;
using SignalStudio.Engine;

namespace SignalStudio
{
    /// <summary>
    /// What an instrument says about itself: *IDN? gives "maker,model,serial,firmware" and *OPT?
    /// the comma-separated options.
    /// </summary>
    public class HardwareResource
    {
        public string ModelNumber { get; private set; }

        public string FirmwareRevision { get; private set; }

        public string ExtOptions { get; private set; }

        /// <summary>
        /// Whether the instrument answered at the last UpdateConnection.
        /// </summary>
        public bool Connected { get; private set; }

        /// <summary>
        /// Asks the instrument again; an instrument that cannot be reached leaves Connected false
        /// and the log tells why.
        /// </summary>
        public void UpdateConnection(Instrument instrument)
        {
            try
            {
                var idn = instrument.Query("*IDN?").Split(',');
                ModelNumber = idn.Length > 1 ? idn[1].Trim() : string.Empty;
                FirmwareRevision = idn.Length > 3 ? idn[3].Trim() : string.Empty;
                ExtOptions = instrument.Query("*OPT?").Trim().Trim('"');
                Connected = true;
            }
            catch (InvalidInstrumentException ex)
            {
                Connected = false;
                instrument.Log.Warning(ex.Message);
            }
        }

        /// <summary>
        /// Whether the instrument has one of the comma-separated options; when it has none and
        /// throwIfMissing is set, throws InvalidInstrumentException.
        /// </summary>
        public bool CheckAny(string options, bool throwIfMissing)
        {
            var installed = (ExtOptions ?? string.Empty).SplitByComma();
            if ((options ?? string.Empty).SplitByComma().Any(x => installed.Contains(x, StringComparer.OrdinalIgnoreCase)))
            {
                return true;
            }

            if (throwIfMissing)
            {
                throw new InvalidInstrumentException(string.Format("The instrument {0} needs one of the options {1}.", ModelNumber, options));
            }

            return false;
        }
    }

    /// <summary>
    /// Signal generator families by model number.
    /// </summary>
    public static class ModelNumberInfo
    {
        /// <summary>
        /// The first vector generators of the N51x1/N51x2 line, such as N5182A.
        /// </summary>
        public static bool IsMxgA(string model) => IsN51(model, 'A');

        /// <summary>
        /// Their successors, such as N5172B and N5182B.
        /// </summary>
        public static bool IsMxgB(string model) => IsN51(model, 'B');

        /// <summary>
        /// The older E44xx and E82xx generators, such as E4438C and E8267D.
        /// </summary>
        public static bool IsEsgPsg(string model)
        {
            return model != null && (model.StartsWith("E44", StringComparison.OrdinalIgnoreCase) || model.StartsWith("E82", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsN51(string model, char series)
        {
            return model != null && model.Length == 6 && model.StartsWith("N51", StringComparison.OrdinalIgnoreCase)
                && char.ToUpperInvariant(model[5]) == series;
        }
    }
}

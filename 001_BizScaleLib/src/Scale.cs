/*
 * Scale contract on top of Device: reading state, weight and tare, zeroing and taring; UNDERLOAD
 * and OVERLOAD are state values.
 */
using System.IO.Ports;

namespace BizScaleLib
{
    public abstract class Scale:Device 
    {
        public const int UNDERLOAD = 1;
        public const int OVERLOAD = 2;
        public abstract int GetStateWeightTare(out int state, out double weight, out decimal tare);
        public abstract int Zero();
        public abstract int Tare();
        public abstract int GetTare(out decimal tare);
    }
}

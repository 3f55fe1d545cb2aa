using System;

namespace Sample
{
    public class Calc
    {
        public int Add(int a, int b)
        {
            return a + b;
        }

        public int Subtract(int a, int b)
        {
            return a - b;
        }

        public static double Power(double x, ref double y, out string text)
        {
            text = "power";
            return Math.Pow(x, y);
        }
    }
}

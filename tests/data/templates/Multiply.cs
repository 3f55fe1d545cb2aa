using System;
using System.Text;

namespace Templates
{
    public class Template
    {
        public static double Multiply(double x, ref double y, out string text)
        {
            text = String.Format("{0}", x * y);
            return x * y;
        }
    }
}

namespace Sample
{
    public static class Util
    {
        public static string Name()
        {
            return "Sample";
        }
    }
}

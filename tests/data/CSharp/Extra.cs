namespace Sample
{
    public class Extra
    {
    }
}

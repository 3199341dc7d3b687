/*
 * Holds the application version string as a compile-time constant.
 */
namespace FreshPrinter
{
    public class Consts
    {
        public const string VERSION = "1.0.8";
    }
}

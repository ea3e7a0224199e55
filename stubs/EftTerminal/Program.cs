// SKELETON - to be filled in
namespace EftTerminal
{
    internal static class Program
    {
        private static void Main(string[] args) { }
    }
}

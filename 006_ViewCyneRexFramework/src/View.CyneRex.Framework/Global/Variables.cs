using System;

namespace Global
{
    public static class Variables
    {
        /// <summary>
        /// The program's shared random; gives seeds to local generators.
        /// </summary>
        public static readonly SharedRandom MainRandom = new SharedRandom();

        /// <summary>
        /// Name of the running product, used in pipe names.
        /// </summary>
        public static string GetProductState()
        {
            return "CyneRex";
        }
    }

    public class SharedRandom
    {
        private readonly Random _random = new Random();

        public int GetNext()
        {
            lock (_random)
                return _random.Next();
        }
    }
}

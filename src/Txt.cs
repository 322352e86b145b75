using UnityEngine;

namespace ChestFinder
{
    internal static class Txt
    {
        // Distância curta em metros inteiros, como "12m".
        public static string Distance(float metres) => Mathf.RoundToInt(metres) + "m";
    }
}

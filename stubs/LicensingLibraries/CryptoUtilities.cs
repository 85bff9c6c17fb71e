// Stands in for the obfuscator's CryptoHelpers.CryptoUtilities (hidden strings and key helpers of the licensing
// code). It is not served and nothing is decoded here: every member refuses.
using System;
using System.Security.Cryptography;

namespace CryptoHelpers
{
    public static class CryptoUtilities
    {
        public static SymmetricAlgorithm haIyGaeup() => throw new NotSupportedException("The licensing library is not available.");

        public static byte[] y0Ev1HohZ(byte[] data) => throw new NotSupportedException("The licensing library is not available.");

        public static string tIIgLaEAD(int id) => throw new NotSupportedException("The licensing library is not available.");
    }
}

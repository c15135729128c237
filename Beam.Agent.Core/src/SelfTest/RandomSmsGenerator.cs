/*
 * Produces a verification SMS body by formatting a resource template with a random number from one
 * shared Random; Next's upper bound is exclusive, so the number is between 1000 and 9999.
 */
using System;
using Beam.Agent.Core.Properties;

namespace Beam.Agent.Core.SelfTest
{
    internal class RandomSmsGenerator
    {
        private static readonly Random Rnd = new Random(); 

        public static string GetSmsBody()
        {
            return string.Format(Resources.BeamVerificationSms, GetRandomNumber());
        }
        private static int GetRandomNumber()
        {
            return Rnd.Next(1000,10000);
        }
    }
}

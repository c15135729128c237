/*
 * Builds the shared application-version type around a minimum supported version: a fixed default
 * here, or one the caller passes in.
 */
using System;
using Beam.Common.Droid;

namespace Beam.Agent.Droid
{
    internal class AgentApplicationVersion : ApplicationVersion
    {
        /// <summary>
        /// The `new` modifier hides any same-named member of the base type.
        /// </summary>
        public new const string MinimumVersion = "0.0.52";

        public AgentApplicationVersion() : this(new Version(MinimumVersion))
        {
        }

        public AgentApplicationVersion(Version minimumSupported) : base(minimumSupported)
        {
        }
    }
}

/*
 * Holds fixed values shared across the program: Guid keys for categories, platforms, the one
 * family and regions, display names for some platforms, a path length limit, and HTTP header names
 * with authorization scheme words. Each nested class parses its Guids once, the first time that
 * class is touched.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.NDI.Common
{
    public static class Constants
    {
        public static class Categories
        {
            public static readonly Guid SDK = Guid.Parse("A18E3061-52FC-4E82-9D09-0FF882E05242");
            public static readonly Guid Sandbox = Guid.Parse("7ED5D688-1391-4192-AFB4-FE77881966E2");
            public static readonly Guid Bundle = Guid.Parse("821B4FB8-AE14-4492-8E74-37C261FC1CBD");
        }

        public static class Platforms
        {
            public static readonly Guid WiiU      = Guid.Parse("A293F018-2D6B-11E4-8456-0800275C298A");
            public static readonly Guid Cyletec3DS = Guid.Parse("CFFFE522-45BB-11E4-89D5-0800275C298A");
            public static readonly Guid Wii       = Guid.Parse("D0003B41-45BB-11E4-89D5-0800275C298A");
            public static readonly Guid CyletecDS = Guid.Parse("D0008470-45BB-11E4-89D5-0800275C298A");
            public static readonly Guid NX        = Guid.Parse("BB16DFB7-4F95-4C40-8473-32294679C994");
            public static readonly Guid PC        = Guid.Parse("2900C268-86B3-48CF-AA88-DB6F96280E79");

            /// <summary>
            /// Lists the six platform ids above, in declaration order. Static initializers run in
            /// textual order, so the six fields must stay declared above this line. If they were
            /// moved below it, the array would capture default Guid values.
            /// </summary>
            public static IEnumerable<Guid> AllPlatforms = new[] { WiiU, Cyletec3DS, Wii, CyletecDS, NX, PC };
        }

        public static class Families
        {
            public static readonly Guid NDI = Guid.Parse("6CF18739-AE80-4F3D-880F-7DF66B544AA5");
        }

        /// <summary>
        /// Holds display strings for five platforms; there is no PC entry.
        /// </summary>
        public static class PlatformNames
        {
            public static readonly string WiiU = "Wii U";
            public static readonly string NX = "Cyletec Switch";
            public static readonly string Wii = "Wii";
            public static readonly string Cyletec3DS = "Cyletec 3DS";
            public static readonly string CyletecDS = "Cyletec DS";
        }

        public static class Regions
        {
            public static readonly Guid Japan = Guid.Parse("4E78B9BD-AFC4-4255-B96C-0496A52CDBF9");
            public static readonly Guid NorthAmerica = Guid.Parse("31256E8B-CB92-40AC-829A-FF7D3A465026");
            public static readonly Guid Europe = Guid.Parse("99006082-E47C-4BD1-9703-5C1DE4CC2176");
            public static readonly Guid China = Guid.Parse("6D722905-AC55-4B8A-8AB7-B87ED6BA518D");
            public static readonly Guid Taiwan = Guid.Parse("442DA38D-4A0B-4551-B24F-44773F636BC6");
            public static readonly Guid Korea = Guid.Parse("AD3097F9-ECC4-417D-82B0-BFADC6987F5B");

            /// <summary>
            /// AllRegions is a Guid of its own, not built from the six region ids above, so it
            /// cannot be derived from them.
            /// </summary>
            public static readonly Guid AllRegions = Guid.Parse("CE51A338-24F1-4C2F-AEB3-F6215C7BC05C");
        }

        public static class FileSystem
        {
            public static readonly int MaxPathLength = 259;
        }

        /// <summary>
        /// These are static readonly strings rather than const, so they cannot be used as attribute
        /// arguments or switch case labels.
        /// </summary>
        public static class HttpHeaders
        {
            public static readonly string Authorization = "Authorization";
            public static readonly string XCyletecLiferayOMASRequest = "X-Cyletec-Liferay-OMAS-Request";
            public static readonly string XCyletecNDISchemaVersions = "X-Cyletec-NDI-Schema-Versions";
            public static readonly string UserAgent = "User-Agent";
            public static readonly string XForwardedFor = "X-Forwarded-For";

            /// <summary>
            /// Scheme words that go before the credential in an Authorization header value,
            /// separated by a space, as in "Bearer token".
            /// </summary>
            public static class AuthTypes
            {
                public static readonly string Basic = "Basic";
                public static readonly string Bearer = "Bearer";
            }
        }
    }
}

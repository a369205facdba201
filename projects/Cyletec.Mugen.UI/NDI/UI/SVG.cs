/*
 * Turns SVG markup into WPF Geometry objects, one per path element. The base64 and string methods
 * decode and parse, then pass an XDocument to PathDataFromXml. That method uses only the first g
 * element, reads a translate offset from its transform, and shifts each path's first move-to point
 * by that offset before Geometry.Parse. The result is built lazily, so bad path data throws while
 * it is enumerated, not when the method returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Xml.Linq;

namespace Cyletec.NDI.UI {
    public class SVG {
        /// <summary>
        /// base64에 저장된 svg 데이터를 PathData에서 사용가능한 형태로 만들어준다
        /// </summary>
        /// <param name="base64">base64</param>
        public static IEnumerable<Geometry> PathDataFromBase64(string base64) {
            // Invalid base64 throws FormatException, and the bytes are read as UTF-8.
            var bytes = Convert.FromBase64String(base64);
            return SVG.PathDataFromString(Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// svg Text에서 Path 데이터를 만들어준다
        /// </summary>
        /// <param name="svg">SVG Text</param>
        public static IEnumerable<Geometry> PathDataFromString(string svg) {
            return SVG.PathDataFromXml(XDocument.Parse(svg));
        }

        /// <summary>
        /// XML 객체를 이용해 Path 데이터를 만들어준다
        /// </summary>
        /// <param name="xml">xml</param>
        public static IEnumerable<Geometry> PathDataFromXml(XDocument xml) {
            // Descendants leaves out the root itself, and matching on LocalName ignores the SVG
            // namespace; only the first g found is used.
            var gElement = xml.Root.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals("g", StringComparison.InvariantCultureIgnoreCase));
            if(gElement == null) {
                return Enumerable.Empty<Geometry>();
            }

            double translateX = 0;
            double translateY = 0;
            var transform = gElement.Attribute("transform");
            // Only a transform beginning with translate is read, and any other leaves both offsets
            // at zero; for example, translate(10.5,-3) gives 10.5 and -3.
            if(transform != null && transform.Value.StartsWith("translate")) {
                int startParenthesis = transform.Value.IndexOf('(');
                int endParenthesis = transform.Value.IndexOf(')');

                string value = transform.Value.Substring(startParenthesis + 1, endParenthesis - startParenthesis - 1);
                var values = value.Split(',');

                translateX = double.Parse(values[0], CultureInfo.InvariantCulture);
                translateY = double.Parse(values[1], CultureInfo.InvariantCulture);
            }

            return gElement
                .Descendants()
                .Where(d => d.Name.LocalName.Equals("path", StringComparison.InvariantCultureIgnoreCase))
                .Select(p => p.Attribute("d").Value)
                .Select(d => {
                    // Only paths starting with a lowercase m and a space are shifted. For example,
                    // "m 2,3 l 4,0" with translate(10,-3) becomes "m 12,0 l 4,0", and the relative
                    // segments that follow move with the new start.
                    if(d.StartsWith("m")) {
                        string[] md = d.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        string[] point = md[1].Split(',');
                        double x = double.Parse(point[0], CultureInfo.InvariantCulture);
                        double y = double.Parse(point[1], CultureInfo.InvariantCulture);
                        x += translateX;
                        y += translateY;
                        md[1] = x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture);

                        d = string.Join(" ", md);
                    }

                    var pathData = Geometry.Parse(d);
                    return pathData;

                });
        }
    }
}

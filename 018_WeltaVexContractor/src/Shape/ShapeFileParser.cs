/*
 * Reads geometry from ESRI shapefile main files and from KML or KMZ documents into a Shape. The
 * byte[] and file name overloads open a stream and delegate to the Stream overload. For
 * shapefiles, the 100-byte main header is consumed and its shape type picks one record parser.
 * That parser loops over records until the stream ends, skipping Z and M values and keeping X as
 * Longitude and Y as Latitude. For KML, the XML is loaded and every Point, LineString and Polygon
 * element at any depth becomes points, a polyline or a polygon. Results are appended to the
 * Shape's lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.Xml;

namespace WeltaVex.Contractor.Shape
{
    public static class ShapeFileParser
    {
        /// <summary>
        /// Opens the file read-only while allowing other readers, and the using block closes it
        /// after parsing.
        /// </summary>
        public static void ParseFromShapeFile(string fileName, Shape shape)
        {
            using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                ParseFromShapeFile(fs, shape);
            }
        }

        public static void ParseFromShapeFile(byte[] buffer, Shape shape)
        {
            using (MemoryStream ms = new MemoryStream(buffer, false))
            {
                ParseFromShapeFile(ms, shape);
            }
        }

        /// <summary>
        /// The header's type only chooses the parser; each record's own type then decides which Z
        /// or M values are skipped.
        /// </summary>
        public static void ParseFromShapeFile(Stream fs, Shape shape)
        {
            // Rewinding makes a reused or freshly written stream parse from its start, so the
            // stream must support seeking.
            fs.Seek(0, SeekOrigin.Begin);
            // Disposing this reader also closes the stream it wraps.
            using (BinaryReader br = new BinaryReader(fs))
            {
                // The reads from here through bmz consume exactly the 100-byte main header (24 + 4
                // + 4 + 4 + 32 + 32), leaving the reader at the first record.
                byte[] b = br.ReadBytes(24);
                /*
                 Bytes: 24-27, Integer, File Length, Big Endian
                 */
                int filelength = br.ReadInt32();

                /*
                 Bytes: 28-31 Integer 1000, Version, Little Endian
                 Bytes: 32-35 Integer, Shape Type, Little Endian
                 */
                int version = br.ReadInt32();
                int sheptype = br.ReadInt32();

                /*
                 c. Bytes 36-43: Double, Minimum X, Little Endian
                 d. Bytes 44-51: Double, Minimum Y, Little Endian
                 e. Bytes 52-59: Double, Maximum X, Little Endian
                 f. Bytes 60-67: Double, Maximum Y, Little Endian
                 */
                double xmin = br.ReadDouble();
                double ymin = -1 * br.ReadDouble();
                double xmax = br.ReadDouble();
                double ymax = -1 * br.ReadDouble();
                double xlen = xmax - xmin;
                double ylen = ymin - ymax;

                /*
                 g. Bytes 68-75: Double, Minimum M, Little Endian
                 h. Bytes 76-83: Double, Maximum M, Little Endian
                 i. Bytes 84-91: Double, Minimum Z, Little Endian
                 j. Bytes 92-99: Double, Maximum Z, Little Endian
                 */

                byte[] bmz = br.ReadBytes(32);


                // Points from all records go into one new MapPoints, while polylines and polygons
                // each add one object per record. Any other type, listed or not, leaves the Shape
                // untouched and the records unread.
                switch (sheptype)
                {
                    case ShapeTypes.Point:
                    case ShapeTypes.PointZ:
                    case ShapeTypes.PointM:
                        MapPoints points = new MapPoints();
                        shape.Points.Add(points);
                        ParsePoints(br, points);
                        break;
                    case ShapeTypes.PolyLine:
                    case ShapeTypes.PolyLineZ:
                    case ShapeTypes.PolyLineM:
                        ParsePolylines(br, shape.Polylines);
                        break;
                    case ShapeTypes.Polygon:
                    case ShapeTypes.PolygonZ:
                    case ShapeTypes.PolygonM:
                        ParsePolygons(br, shape.Polygons);
                        break;
                    case 2:    //  Undefined
                        break;
                    case 4:    //  Multipoint
                        break;
                    case 12:    //  MultipointZ
                        break;
                    case 14:    //  MultipatchZ
                        break;
                    case 22:    //  MultipointM
                        break;
                    case 24:    //  MultipatchM
                        break;
                    default:
                        break;
                }
            }
        }
        public static void ParseFromZipFile(Stream stream, Shape shape)
        {
        }

        public static void ParseFromZipFile(byte[] buffer, Shape shape)
        {
            using (MemoryStream ms = new MemoryStream(buffer, false))
            {
                ParseFromZipFile(ms, shape);
            }
        }

        public static void ParseFromZipFile(string filename, Shape shape)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                ParseFromZipFile(fs, shape);
            }
        }

        /// <summary>
        /// Reads point records until the stream ends, with each record adding one point to the same
        /// MapPoints.
        /// </summary>
        static void ParsePoints(BinaryReader binaryReader, MapPoints points)
        {
            // PeekChar returning -1 at end of stream is the only loop exit, so a truncated record
            // ends in an end-of-stream exception from the next read.
            while (binaryReader.PeekChar() != -1)
            {
                // The record number and content length are read only to move past the 8-byte
                // record header.
                binaryReader.ReadUInt32();
                binaryReader.ReadInt32();
                // The record's own type decides how many trailing values are skipped below.
                int shapetype = binaryReader.ReadInt32();
                MapPoint point1 = new MapPoint();
                point1.Longitude = binaryReader.ReadDouble();
                point1.Latitude = binaryReader.ReadDouble();
                points.Points.Add(point1);

                // PointZ carries Z and M after X,Y, and PointM only M; both are discarded so the
                // next record starts at the right offset.
                if (shapetype == ShapeTypes.PointZ)
                {
                    binaryReader.ReadDouble();
                    binaryReader.ReadDouble();
                }
                else if (shapetype == ShapeTypes.PointM)
                {
                    binaryReader.ReadDouble();
                }
            }
        }

        /// <summary>
        /// Builds one Polyline per record, splitting its flat point array into parts by the part
        /// start indices.
        /// </summary>
        static void ParsePolylines(BinaryReader binaryReader, List<Polyline> polylines)
        {
            while (binaryReader.PeekChar() != -1)
            {
                Polyline poly = new Polyline();
                polylines.Add(poly);
                binaryReader.ReadUInt32();
                binaryReader.ReadInt32();
                int shapetype = binaryReader.ReadInt32();

                // The record's bounding box, minimum X and Y then maximum X and Y in the standard
                // layout, is stored as TopLeft then BottomRight.
                poly.TopLeft = new MapPoint();
                poly.BottomRight = new MapPoint();
                poly.TopLeft.Longitude = binaryReader.ReadDouble();
                poly.TopLeft.Latitude = binaryReader.ReadDouble();
                poly.BottomRight.Longitude = binaryReader.ReadDouble();
                poly.BottomRight.Latitude = binaryReader.ReadDouble();


                List<int> lsIndexes = new List<int>();
                // Part count comes before point count, followed by one start index per part.
                int ringCount = binaryReader.ReadInt32();
                int pointCount = binaryReader.ReadInt32();
                for (int n = 0; n < ringCount; n++)
                {
                    int iIndex = 0;
                    iIndex = binaryReader.ReadInt32();
                    lsIndexes.Add(iIndex);
                }

                MapPoints ring = null;
                int currentStart = 0;
                for (int m = 0; m < pointCount; m++)
                {
                    // A new part starts when m reaches the next start index; e.g. starts [0, 3]
                    // with 5 points put points 0–2 in the first part and 3–4 in the second.
                    if (currentStart < lsIndexes.Count && lsIndexes[currentStart] == m)
                    {
                        ring = new MapPoints();
                        poly.Parts.Add(ring);
                        currentStart++;
                    }
                    MapPoint point = new MapPoint();
                    point.Longitude = binaryReader.ReadDouble();
                    point.Latitude = binaryReader.ReadDouble();
                    ring.Points.Add(point);
                }

                // Z variants append a Z range and one Z per point, then an M range and one M per
                // point; M variants have only the M block. With 5 points, a PolyLineZ record skips
                // 2 + 5 + 2 + 5 = 14 doubles.
                if (shapetype == ShapeTypes.PolyLineZ)
                {
                    binaryReader.ReadDouble();
                    binaryReader.ReadDouble();
                    for (int m = 0; m < pointCount; m++)
                        binaryReader.ReadDouble();

                    binaryReader.ReadDouble();
                    binaryReader.ReadDouble();
                    for (int m = 0; m < pointCount; m++)
                        binaryReader.ReadDouble();
                }
                else if (shapetype == ShapeTypes.PolyLineM)
                {
                    binaryReader.ReadDouble();
                    binaryReader.ReadDouble();
                    for (int m = 0; m < pointCount; m++)
                        binaryReader.ReadDouble();
                }
            }
        }
        /// <summary>
        /// Uses the same record layout and part splitting as ParsePolylines, storing the parts as
        /// polygon rings.
        /// </summary>
        static void ParsePolygons(BinaryReader binaryReader, List<Polygon> ls)
        {
            while (binaryReader.PeekChar() != -1)
            {
                binaryReader.ReadUInt32();
                binaryReader.ReadInt32();
                int shapetype = binaryReader.ReadInt32();

                Polygon polygon1 = new Polygon();
                polygon1.TopLeft = new MapPoint();
                polygon1.BottomRight = new MapPoint();
                polygon1.TopLeft.Longitude = binaryReader.ReadDouble();
                polygon1.TopLeft.Latitude = binaryReader.ReadDouble();
                polygon1.BottomRight.Longitude = binaryReader.ReadDouble();
                polygon1.BottomRight.Latitude = binaryReader.ReadDouble();


                List<int> lsIndexes = new List<int>();
                int ringCount = binaryReader.ReadInt32();
                int pointCount = binaryReader.ReadInt32();
                for (int n = 0; n < ringCount; n++)
                {
                    int iIndex = binaryReader.ReadInt32();
                    lsIndexes.Add(iIndex);
                }

                MapPoints ring = null;
                int currentStart = 0;
                for (int m = 0; m < pointCount; m++)
                {
                    if (currentStart < lsIndexes.Count && lsIndexes[currentStart] == m)
                    {
                        ring = new MapPoints();
                        polygon1.Rings.Add(ring);
                        currentStart++;
                    }
                    MapPoint point = new MapPoint();
                    point.Longitude = binaryReader.ReadDouble();
                    point.Latitude = binaryReader.ReadDouble();
                    ring.Points.Add(point);
                }

                // Unlike ParsePolylines, the polygon is added only after its points are read, so a
                // read failure partway through a record leaves it out.
                ls.Add(polygon1);

                // Skips 2 + n doubles per Z or M block, as in ParsePolylines, keeping the reader
                // aligned on the next record.
                if (shapetype == ShapeTypes.PolygonZ)
                {
                    binaryReader.ReadDouble();
                    binaryReader.ReadDouble();
                    for (int m = 0; m < pointCount; m++)
                        binaryReader.ReadDouble();

                    binaryReader.ReadDouble();
                    binaryReader.ReadDouble();
                    for (int m = 0; m < pointCount; m++)
                        binaryReader.ReadDouble();
                }
                else if (shapetype == ShapeTypes.PolygonM)
                {
                    binaryReader.ReadDouble();
                    binaryReader.ReadDouble();
                    for (int m = 0; m < pointCount; m++)
                        binaryReader.ReadDouble();
                }
            }
        }


        /// <summary>
        /// Shape type codes from the shapefile format that the switch and record parsers compare
        /// against; the Z and M variants are the base code plus 10 and plus 20.
        /// </summary>
        static class ShapeTypes
        {
            public const int Point = 1;
            public const int PointZ = 11;
            public const int PointM = 21;
            public const int PolyLine = 3;
            public const int PolyLineZ = 13;
            public const int PolyLineM = 23;
            public const int Polygon = 5;
            public const int PolygonZ = 15;
            public const int PolygonM = 25;
        }

        public static void ParseFromKMZFile(byte[] buffer, Shape shape)
        {
            using (MemoryStream ms = new MemoryStream(buffer, false))
            {
                ParseFromKMZFile(ms, shape);
            }
        }

        /// <summary>
        /// Treats the stream as a zip archive and parses every entry whose name ends in .kml
        /// (case-insensitively) into the same Shape, so a KMZ holding several KML files accumulates
        /// all of them.
        /// </summary>
        public static void ParseFromKMZFile(Stream stream, Shape shape)
        {
            // Disposing the archive also disposes the stream it was opened on.
            using (ZipArchive archive = new ZipArchive(stream))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string pathext = Path.GetExtension(entry.Name);
                    if (string.Compare(pathext, ".kml", true) == 0)
                    {
                        using (StreamReader sr = new StreamReader(entry.Open()))
                        {
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                // The entry is copied into a seekable MemoryStream because
                                // ParseFromKMLFile rewinds to position 0; the copy leaves the
                                // position at the end, and that rewind resets it.
                                entry.Open().CopyTo(memoryStream);
                                ParseFromKMLFile(memoryStream, shape);
                            }
                        }
                    }
                }
            }
        }

        public static void ParseFromKMLFile(string fileName, Shape shape)
        {
            using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                ParseFromKMLFile(fs, shape);
            }
        }
        public static void ParseFromKMLFile(byte[] buffer, Shape shape)
        {
            using (MemoryStream ms = new MemoryStream(buffer, false))
            {
                ParseFromKMLFile(ms, shape);
            }
        }

        /// <summary>
        /// Loads the whole document, then collects matching elements at any depth under the root,
        /// so geometries nested in placemarks or folders are all found.
        /// </summary>
        public static void ParseFromKMLFile(Stream fs, Shape shape)
        {
            fs.Seek(0, SeekOrigin.Begin);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are parsed, but with XmlResolver null on both the reader and the document, no
            // external resource named by the document is fetched.
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(fs, settings))
            {
                xmlDoc.Load(reader);
            }
            XmlElement xmlRoot = xmlDoc.DocumentElement;

            XmlNodeList placemarks = xmlRoot.GetElementsByTagName("Point");
            foreach (XmlElement node in placemarks)
            {
                ParseKMLPoints(node, shape.Points);
            }
            var nodesline = xmlRoot.GetElementsByTagName("LineString");
            foreach (XmlElement node in nodesline)
            {
                ParseKMLLines(node, shape.Polylines);
            }
            var nodeslinearring = xmlRoot.GetElementsByTagName("Polygon");
            foreach (XmlElement node in nodeslinearring)
            {
                ParseKMLPolygons(node, shape.Polygons);
            }

        }

        /// <summary>
        /// Each KML Point becomes its own MapPoints holding one point; a Point without a
        /// coordinates child adds nothing.
        /// </summary>
        private static void ParseKMLPoints(XmlElement node, List<MapPoints> ls)
        {
            if (node == null) return;
            XmlElement nodecoordinates = node["coordinates"];
            if (nodecoordinates == null) return;

            MapPoints mpoints = new MapPoints();
            ls.Add(mpoints);

            string s = nodecoordinates.InnerText.Trim();
            // The coordinates text is lon,lat[,alt], and only the first two fields are read, so
            // altitude is ignored.
            string[] slines = s.Split(',');
            MapPoint pt = new MapPoint();
            double ddd = 0;
            // A field that fails invariant-culture parsing leaves that coordinate at 0 instead of
            // throwing; e.g. "abc,20" yields Longitude 0 and Latitude 20.
            if (double.TryParse(slines[0], NumberStyles.Float, CultureInfo.InvariantCulture, out ddd))
                pt.Longitude = ddd;
            if (double.TryParse(slines[1], NumberStyles.Float, CultureInfo.InvariantCulture, out ddd))
                pt.Latitude = ddd;
            mpoints.Points.Add(pt);
        }

        private static void ParseKMLLines(XmlElement node, List<Polyline> ls)
        {
            if (node == null) return;
            XmlElement nodecoordinates = node["coordinates"];
            if (nodecoordinates == null) return;

            Polyline poly = new Polyline();
            ls.Add(poly);

            MapPoints mpoints = new MapPoints();
            poly.Parts.Add(mpoints);

            string s = nodecoordinates.InnerText.Trim();
            // Tuples are separated by any run of spaces, tabs or line breaks; e.g. "10.5,20.25,0
            // 11,21,0" gives two tuples and the points (10.5, 20.25) and (11, 21).
            string[] slines = s.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            double ddd = 0;
            foreach (var sline in slines)
            {
                // Within a tuple only longitude and latitude are used, with the same fallback to 0
                // when parsing fails.
                string[] ss = sline.Split(',');
                MapPoint pt = new MapPoint();
                if (double.TryParse(ss[0], NumberStyles.Float, CultureInfo.InvariantCulture, out ddd))
                    pt.Longitude = ddd;
                if (double.TryParse(ss[1], NumberStyles.Float, CultureInfo.InvariantCulture, out ddd))
                    pt.Latitude = ddd;
                mpoints.Points.Add(pt);
            }
        }

        /// <summary>
        /// Reads only outerBoundaryIs/LinearRing/coordinates, taking the first matching child at
        /// each level, so the polygon gets one ring and inner boundaries are not read; any missing
        /// level adds nothing.
        /// </summary>
        private static void ParseKMLPolygons(XmlElement node, List<Polygon> ls)
        {
            if (node == null) return;
            XmlElement boundarynode = node["outerBoundaryIs"];
            if (boundarynode == null) return;
            XmlElement ringnode = boundarynode["LinearRing"];
            if (ringnode == null) return;
            XmlElement nodecoordinates = ringnode["coordinates"];
            if (nodecoordinates == null) return;

            Polygon polygon = new Polygon();
            ls.Add(polygon);

            MapPoints mpoints = new MapPoints();
            polygon.Rings.Add(mpoints);

            string s = nodecoordinates.InnerText.Trim();
            string[] slines = s.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            double ddd = 0;
            foreach (var sline in slines)
            {
                string[] ss = sline.Split(',');
                MapPoint pt = new MapPoint();
                if (double.TryParse(ss[0], NumberStyles.Float, CultureInfo.InvariantCulture, out ddd))
                    pt.Longitude = ddd;
                if (double.TryParse(ss[1], NumberStyles.Float, CultureInfo.InvariantCulture, out ddd))
                    pt.Latitude = ddd;
                mpoints.Points.Add(pt);
            }
        }
    }

}

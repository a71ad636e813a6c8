// Stands in for the Astronomy Engine package, which cannot be had here. It computes low-precision
// positions: the Sun from its mean elements and equation of centre, the Moon from the main
// periodic terms of its longitude, latitude and distance, and Venus and the Earth from Keplerian
// mean elements. Times are treated as UT, and results are good to a fraction of a degree.
using System;

namespace CosineKitty
{
    public enum Body
    {
        Moon,
        Venus
    }

    public enum Visibility
    {
        Morning,
        Evening
    }

    public enum EclipseKind
    {
        Penumbral,
        Partial,
        Annular,
        Total
    }

    public class AstroTime
    {
        /// <summary>
        /// Days from 2000-01-01 12:00 UT (JD 2451545).
        /// </summary>
        public readonly double ut;

        public AstroTime(double ut)
        {
            this.ut = ut;
        }
    }

    public struct ElongationResult
    {
        public double elongation;
        public Visibility visibility;
    }

    public struct IlluminationResult
    {
        public double phase_fraction;
    }

    public struct EclipseResult
    {
        public EclipseKind kind;
        public AstroTime peak;
    }

    public static class Astronomy
    {
        private const double Deg = Math.PI / 180.0;
        private const double KmPerAu = 149597870.7;
        private const double EarthRadiusKm = 6378.14;
        private const double MoonRadiusKm = 1737.4;
        private const double SunRadiusKm = 696000.0;
        private const double SynodicMonth = 29.530588;

        // Main periodic terms of the Moon's longitude (1e-6 degree) and distance (1e-3 km), by
        // multiples of D, M, M' and F.
        private static readonly int[,] MoonLongitudeTerms =
        {
            { 0, 0, 1, 0, 6288774, -20905355 }, { 2, 0, -1, 0, 1274027, -3699111 },
            { 2, 0, 0, 0, 658314, -2955968 }, { 0, 0, 2, 0, 213618, -569925 },
            { 0, 1, 0, 0, -185116, 48888 }, { 0, 0, 0, 2, -114332, -3149 },
            { 2, 0, -2, 0, 58793, 246158 }, { 2, -1, -1, 0, 57066, -152138 },
            { 2, 0, 1, 0, 53322, -170733 }, { 2, -1, 0, 0, 45758, -204586 },
            { 0, 1, -1, 0, -40923, -129620 }, { 1, 0, 0, 0, -34720, 108743 },
            { 0, 1, 1, 0, -30383, 104755 }, { 2, 0, 0, -2, 15327, 10321 },
            { 0, 0, 1, 2, -12528, 0 }, { 0, 0, 1, -2, 10980, 79661 },
            { 4, 0, -1, 0, 10675, -34782 }, { 0, 0, 3, 0, 10034, -23210 },
            { 4, 0, -2, 0, 8548, -21636 }, { 2, 1, -1, 0, -7888, 24208 },
            { 2, 1, 0, 0, -6766, 30824 }, { 1, 0, -1, 0, -5163, -8379 },
            { 1, 1, 0, 0, 4987, -16675 }, { 2, -1, 1, 0, 4036, -12831 },
            { 2, 0, 2, 0, 3994, -10445 }, { 4, 0, 0, 0, 3861, -11650 },
            { 2, 0, -3, 0, 3665, 14403 }, { 0, 1, -2, 0, -2689, -7003 },
            { 2, 0, -1, 2, -2602, 0 }, { 2, -1, -2, 0, 2390, 10056 },
            { 1, 0, 1, 0, -2348, 6322 }, { 2, -2, 0, 0, 2236, -9884 }
        };

        // Main periodic terms of the Moon's latitude (1e-6 degree).
        private static readonly int[,] MoonLatitudeTerms =
        {
            { 0, 0, 0, 1, 5128122 }, { 0, 0, 1, 1, 280602 }, { 0, 0, 1, -1, 277693 },
            { 2, 0, 0, -1, 173237 }, { 2, 0, -1, 1, 55413 }, { 2, 0, -1, -1, 46271 },
            { 2, 0, 0, 1, 32573 }, { 0, 0, 2, 1, 17198 }, { 2, 0, 1, -1, 9266 },
            { 0, 0, 2, -1, 8822 }, { 2, -1, 0, -1, 8216 }, { 2, 0, -2, -1, 4324 },
            { 2, 0, 1, 1, 4200 }, { 2, 1, 0, -1, -3359 }, { 2, -1, -1, 1, 2463 },
            { 2, -1, 0, 1, 2211 }, { 2, -1, -1, -1, 2065 }, { 0, 1, -1, -1, -1870 },
            { 4, 0, -1, -1, 1828 }, { 0, 1, 0, 1, -1794 }
        };

        // Keplerian mean elements on the J2000 ecliptic and their rates per century: a (AU), e,
        // I, L, longitude of perihelion and node (degrees).
        private static readonly double[] VenusElements =
        {
            0.72333566, 0.00677672, 3.39467605, 181.97909950, 131.60246718, 76.67984255,
            0.00000390, -0.00004107, -0.00078890, 58517.81538729, 0.00268329, -0.27769418
        };

        private static readonly double[] EarthElements =
        {
            1.00000261, 0.01671123, -0.00001531, 100.46457166, 102.93768193, 0.0,
            0.00000562, -0.00004392, -0.01294668, 35999.37244981, 0.32327364, 0.0
        };

        /// <summary>
        /// The Moon's geocentric ecliptic longitude less the Sun's, 0 to 360 degrees.
        /// </summary>
        public static double MoonPhase(AstroTime time)
        {
            return MoonPhaseAt(time.ut);
        }

        public static ElongationResult Elongation(Body body, AstroTime time)
        {
            var (target, sun) = Geocentric(body, time.ut);

            // Seen from the north ecliptic pole, a body turned anticlockwise from the Sun stands
            // east of it and shows after sunset.
            return new ElongationResult
            {
                elongation = Angle(target, sun),
                visibility = sun.X * target.Y - sun.Y * target.X > 0 ? Visibility.Evening : Visibility.Morning
            };
        }

        public static IlluminationResult Illumination(Body body, AstroTime time)
        {
            var (target, sun) = Geocentric(body, time.ut);

            // The phase angle is the Sun-body-Earth angle; the lit fraction of the disc is
            // (1 + cos phase angle) / 2.
            double phaseAngle = Angle(sun - target, -1 * target);

            return new IlluminationResult { phase_fraction = (1 + Math.Cos(phaseAngle * Deg)) / 2 };
        }

        /// <summary>
        /// Walks the full moons from start and returns the first at which the Moon touches the
        /// Earth's shadow.
        /// </summary>
        public static EclipseResult SearchLunarEclipse(AstroTime start)
        {
            double after = start.ut;

            while (true)
            {
                double peak = LeastOf(ShadowAxisDistance, SearchMoonPhase(180.0, after));

                SunPosition(peak, out _, out double sunKm);
                MoonPosition(peak, out _, out _, out double moonKm);

                // Angular radii seen from the Earth's centre; the shadow is enlarged by 2% for the
                // atmosphere.
                double moonParallax = Math.Asin(EarthRadiusKm / moonKm) / Deg;
                double sunParallax = Math.Asin(EarthRadiusKm / sunKm) / Deg;
                double sunRadius = Math.Asin(SunRadiusKm / sunKm) / Deg;
                double moonRadius = Math.Asin(MoonRadiusKm / moonKm) / Deg;
                double umbra = 1.02 * (moonParallax + sunParallax - sunRadius);
                double penumbra = 1.02 * (moonParallax + sunParallax + sunRadius);
                double distance = ShadowAxisDistance(peak);

                if (distance - moonRadius < penumbra)
                {
                    EclipseKind kind =
                        distance + moonRadius < umbra ? EclipseKind.Total :
                        distance - moonRadius < umbra ? EclipseKind.Partial :
                        EclipseKind.Penumbral;

                    return new EclipseResult { kind = kind, peak = new AstroTime(peak) };
                }

                after = peak + 10.0;
            }
        }

        /// <summary>
        /// Walks the new moons from start and returns the first at which the Moon's shadow falls
        /// anywhere on the Earth.
        /// </summary>
        public static EclipseResult SearchGlobalSolarEclipse(AstroTime start)
        {
            double after = start.ut;

            while (true)
            {
                double peak = LeastOf(MoonShadowDistance, SearchMoonPhase(0.0, after));

                MoonShadow(peak, out Vector moon, out Vector axis, out double sunMoonKm);

                // The Earth's centre lies this far down the shadow axis from the Moon, and the
                // cones at that depth have these radii; a negative umbra is the antumbra.
                double depth = -1 * moon * axis;
                double distance = MoonShadowDistance(peak);
                double penumbra = MoonRadiusKm + depth * (SunRadiusKm + MoonRadiusKm) / sunMoonKm;

                if (distance < EarthRadiusKm + penumbra)
                {
                    var kind = EclipseKind.Partial;

                    if (distance < EarthRadiusKm)
                    {
                        // Where the axis first meets the Earth's surface.
                        double surface = depth - Math.Sqrt(EarthRadiusKm * EarthRadiusKm - distance * distance);
                        double umbra = MoonRadiusKm - surface * (SunRadiusKm - MoonRadiusKm) / sunMoonKm;
                        kind = umbra > 0 ? EclipseKind.Total : EclipseKind.Annular;
                    }

                    return new EclipseResult { kind = kind, peak = new AstroTime(peak) };
                }

                after = peak + 10.0;
            }
        }

        private static double MoonPhaseAt(double day)
        {
            SunPosition(day, out double sunLongitude, out _);
            MoonPosition(day, out double moonLongitude, out _, out _);
            return Normalize(moonLongitude - sunLongitude);
        }

        /// <summary>
        /// The first time after the given day at which MoonPhase reaches target.
        /// </summary>
        private static double SearchMoonPhase(double target, double after)
        {
            double day = after + Normalize(target - MoonPhaseAt(after)) * SynodicMonth / 360.0;

            // The Moon gains on the Sun by about 12.2° a day, so each step corrects most of what
            // is left.
            for (int i = 0; i < 30; i++)
            {
                double left = Normalize(target - MoonPhaseAt(day) + 180.0) - 180.0;
                day += left * SynodicMonth / 360.0;

                if (Math.Abs(left) < 1e-7)
                {
                    break;
                }
            }

            return day;
        }

        /// <summary>
        /// Golden-section search for the least of f within a quarter day of centre.
        /// </summary>
        private static double LeastOf(Func<double, double> f, double centre)
        {
            double low = centre - 0.25;
            double high = centre + 0.25;
            double ratio = (Math.Sqrt(5) - 1) / 2;

            for (int i = 0; i < 40; i++)
            {
                double left = high - ratio * (high - low);
                double right = low + ratio * (high - low);

                if (f(left) < f(right))
                {
                    high = right;
                }
                else
                {
                    low = left;
                }
            }

            return (low + high) / 2;
        }

        /// <summary>
        /// Degrees between the Moon and the point opposite the Sun, the axis of the Earth's shadow.
        /// </summary>
        private static double ShadowAxisDistance(double day)
        {
            SunPosition(day, out double sunLongitude, out _);
            MoonPosition(day, out double moonLongitude, out double moonLatitude, out _);
            return Angle(Spherical(moonLongitude, moonLatitude, 1), Spherical(sunLongitude + 180.0, 0, 1));
        }

        /// <summary>
        /// Kilometres from the Earth's centre to the axis of the Moon's shadow.
        /// </summary>
        private static double MoonShadowDistance(double day)
        {
            MoonShadow(day, out Vector moon, out Vector axis, out _);
            Vector toEarth = -1 * moon;
            return (toEarth - (toEarth * axis) * axis).Length;
        }

        private static void MoonShadow(double day, out Vector moon, out Vector axis, out double sunMoonKm)
        {
            SunPosition(day, out double sunLongitude, out double sunKm);
            MoonPosition(day, out double moonLongitude, out double moonLatitude, out double moonKm);
            moon = Spherical(moonLongitude, moonLatitude, moonKm);
            Vector sunToMoon = moon - Spherical(sunLongitude, 0, sunKm);
            sunMoonKm = sunToMoon.Length;
            axis = (1 / sunMoonKm) * sunToMoon;
        }

        /// <summary>
        /// The body and the Sun seen from the Earth, both in one frame.
        /// </summary>
        private static (Vector Target, Vector Sun) Geocentric(Body body, double day)
        {
            if (body == Body.Moon)
            {
                SunPosition(day, out double sunLongitude, out double sunKm);
                MoonPosition(day, out double moonLongitude, out double moonLatitude, out double moonKm);
                return (Spherical(moonLongitude, moonLatitude, moonKm), Spherical(sunLongitude, 0, sunKm));
            }

            Vector earth = Heliocentric(EarthElements, day);
            return (Heliocentric(VenusElements, day) - earth, -1 * earth);
        }

        /// <summary>
        /// The Sun's geocentric ecliptic longitude (degrees, mean equinox of date) and distance (km).
        /// </summary>
        private static void SunPosition(double day, out double longitude, out double distanceKm)
        {
            double t = day / 36525.0;
            double meanLongitude = 280.46646 + 36000.76983 * t + 0.0003032 * t * t;
            double anomaly = (357.52911 + 35999.05029 * t - 0.0001537 * t * t) * Deg;
            double eccentricity = 0.016708634 - 0.000042037 * t;
            double centre =
                (1.914602 - 0.004817 * t) * Math.Sin(anomaly) +
                (0.019993 - 0.000101 * t) * Math.Sin(2 * anomaly) +
                0.000289 * Math.Sin(3 * anomaly);

            longitude = Normalize(meanLongitude + centre);
            distanceKm = KmPerAu * 1.000001018 * (1 - eccentricity * eccentricity) /
                (1 + eccentricity * Math.Cos(anomaly + centre * Deg));
        }

        /// <summary>
        /// The Moon's geocentric ecliptic longitude and latitude (degrees, mean equinox of date) and
        /// distance (km).
        /// </summary>
        private static void MoonPosition(double day, out double longitude, out double latitude, out double distanceKm)
        {
            double t = day / 36525.0;
            double meanLongitude = 218.3164477 + 481267.88123421 * t - 0.0015786 * t * t + t * t * t / 538841;
            double[] arguments =
            {
                297.8501921 + 445267.1114034 * t - 0.0018819 * t * t + t * t * t / 545868,
                357.5291092 + 35999.0502909 * t - 0.0001536 * t * t,
                134.9633964 + 477198.8675055 * t + 0.0087414 * t * t + t * t * t / 69699,
                93.2720950 + 483202.0175233 * t - 0.0036539 * t * t - t * t * t / 3526000
            };
            // Terms in the Sun's anomaly shrink with the Earth's orbital eccentricity.
            double shrink = 1 - 0.002516 * t - 0.0000074 * t * t;

            double sumLongitude = 0;
            double sumDistance = 0;
            double sumLatitude = 0;

            for (int i = 0; i < MoonLongitudeTerms.GetLength(0); i++)
            {
                double angle = 0;

                for (int k = 0; k < 4; k++)
                {
                    angle += MoonLongitudeTerms[i, k] * arguments[k];
                }

                double factor = Math.Pow(shrink, Math.Abs(MoonLongitudeTerms[i, 1]));
                sumLongitude += factor * MoonLongitudeTerms[i, 4] * Math.Sin(angle * Deg);
                sumDistance += factor * MoonLongitudeTerms[i, 5] * Math.Cos(angle * Deg);
            }

            for (int i = 0; i < MoonLatitudeTerms.GetLength(0); i++)
            {
                double angle = 0;

                for (int k = 0; k < 4; k++)
                {
                    angle += MoonLatitudeTerms[i, k] * arguments[k];
                }

                sumLatitude += Math.Pow(shrink, Math.Abs(MoonLatitudeTerms[i, 1])) * MoonLatitudeTerms[i, 4] * Math.Sin(angle * Deg);
            }

            longitude = Normalize(meanLongitude + sumLongitude / 1e6);
            latitude = sumLatitude / 1e6;
            distanceKm = 385000.56 + sumDistance / 1000;
        }

        /// <summary>
        /// Heliocentric position (AU, J2000 ecliptic) from Keplerian mean elements.
        /// </summary>
        private static Vector Heliocentric(double[] elements, double day)
        {
            double t = day / 36525.0;
            double[] now = new double[6];

            for (int k = 0; k < 6; k++)
            {
                now[k] = elements[k] + elements[k + 6] * t;
            }

            double a = now[0];
            double e = now[1];
            double inclination = now[2] * Deg;
            double node = now[5] * Deg;
            double perihelion = (now[4] - now[5]) * Deg;
            double anomaly = Normalize(now[3] - now[4]) * Deg;

            // Kepler's equation by Newton's method.
            double eccentric = anomaly;

            for (int i = 0; i < 10; i++)
            {
                eccentric -= (eccentric - e * Math.Sin(eccentric) - anomaly) / (1 - e * Math.Cos(eccentric));
            }

            double x = a * (Math.Cos(eccentric) - e);
            double y = a * Math.Sqrt(1 - e * e) * Math.Sin(eccentric);

            double cw = Math.Cos(perihelion), sw = Math.Sin(perihelion);
            double cn = Math.Cos(node), sn = Math.Sin(node);
            double ci = Math.Cos(inclination), si = Math.Sin(inclination);

            return new Vector(
                (cw * cn - sw * sn * ci) * x + (-sw * cn - cw * sn * ci) * y,
                (cw * sn + sw * cn * ci) * x + (-sw * sn + cw * cn * ci) * y,
                sw * si * x + cw * si * y);
        }

        private static Vector Spherical(double longitude, double latitude, double distance)
        {
            double lon = longitude * Deg;
            double lat = latitude * Deg;
            return new Vector(
                distance * Math.Cos(lat) * Math.Cos(lon),
                distance * Math.Cos(lat) * Math.Sin(lon),
                distance * Math.Sin(lat));
        }

        private static double Angle(Vector a, Vector b)
        {
            double cosine = a * b / (a.Length * b.Length);
            return Math.Acos(Math.Clamp(cosine, -1.0, 1.0)) / Deg;
        }

        private static double Normalize(double degrees)
        {
            double wrapped = degrees % 360.0;
            return wrapped < 0 ? wrapped + 360.0 : wrapped;
        }

        private readonly record struct Vector(double X, double Y, double Z)
        {
            public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

            public static Vector operator -(Vector a, Vector b) => new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

            public static Vector operator *(double k, Vector a) => new Vector(k * a.X, k * a.Y, k * a.Z);

            public static double operator *(Vector a, Vector b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
    }
}

/*
 * Geometry helpers for planar point work, angle handling and polyline arc conversion, plus
 * AutoLISP functions that read and adjust vertical alignment views in the active BricsCAD drawing.
 * SMPoints offsets points, measures bearings in the range 0 to 2π and intersects infinite lines.
 * SMMath builds on these to normalize and round angles and to derive arc radius, center, sweep and
 * lengths from a bulge or from three points. Several helpers read system variables (VIEWTWIST,
 * AUPREC, DIMALTF) or the current UCS at call time, so their results depend on the active
 * document's settings. The LISP functions share one pattern: validate the argument list, turn a
 * hexadecimal handle string into an ObjectId, open the object in a transaction and act only if it
 * is an AlignmentViewVertical.
 */
using System;



using Teigha.Runtime;
using Bricscad.EditorInput;
using Teigha.Geometry;
using Teigha.DatabaseServices;

using Bricscad.Civil;

namespace VellaVo.BCTools
{
    /// <summary>
    /// Static point helpers used by SMMath; the Polar, Angle and Inters overloads compute from X
    /// and Y only.
    /// </summary>
    public class SMPoints
	    {
		/// <summary>
		/// Snaps pnt with the active editor using the object snap mode string type; any exception
		/// thrown by Snap is swallowed and the input point comes back unchanged, so a caller can't
		/// tell a failed snap from a point that was already on target.
		/// </summary>
		public static Point3d OSnap(Point3d pnt, string type)
		{
		 Bricscad.EditorInput.Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
		 try
			    {
			    return ed.Snap( type, pnt );
			    }
		 // if using incorrect type
		 catch
			    {
			    return pnt;
			    }
		}

	    /// <summary>
	    /// Возвращает точку, смещенную на расстояние distance в направлении угла angle, радиан.
	    /// </summary>
	    /// <param name="point">Стартовая точка</param>
	    /// <param name="angle">Направление смещения (в радианах)</param>
	    /// <param name="distance">Дистанция смещения</param>
	    public static Point3d Polar(Point3d point, double angle, double distance)
	    {
		    // Offsets only X and Y by the polar vector and copies Z from point. Example: (0,0,5)
		    // with angle π/2 and distance 2 gives about (0,2,5), X being a tiny rounding residue
		    // of cos(π/2).
		    return new Point3d(
			    point.X + distance * Math.Cos(angle),
			    point.Y + distance * Math.Sin(angle),
			    point.Z);
	    }

	    /// <summary>
	    /// Возвращает точку, смещенную на расстояние distance в направлении угла angle, радиан.
	    /// </summary>
	    /// <param name="point">Стартовая точка</param>
	    /// <param name="angle">Направление смещения (в радианах)</param>
	    /// <param name="distance">Дистанция смещения</param>
	    public static Point2d Polar(Point2d point, double angle, double distance)
	    {
		    // Same as the 3D overload without Z; a negative distance moves the point toward angle
		    // + π.
		    return new Point2d(
			    point.X + distance * Math.Cos(angle),
			    point.Y + distance * Math.Sin(angle));
	    }

	    /// <summary>
	    /// Возвращает угол, образованный двумя точками - начальной spoint и конечной epoint
	    /// </summary>
	    /// <param name="spoint">Начальная точка</param>
	    /// <param name="epoint">Конечная точка</param>
	    public static double Angle(Point3d spoint, Point3d epoint)
	    {
		    // Returns the bearing from spoint to epoint in [0, 2π): Atan alone only covers (−π/2,
		    // π/2), so the branches below shift it by π for the left half-plane and by 2π for the
		    // lower-right quadrant. Example: to (1,−1) from the origin Atan gives −π/4 and the y<0
		    // branch returns 7π/4; to (−1,−1) it gives π/4 and the first branch returns 5π/4.
		    double x = epoint.X - spoint.X;
		    double y = epoint.Y - spoint.Y;
		    // When x is 0 the division yields ±Infinity and Atan returns ±π/2, so straight up
		    // gives π/2 and straight down 3π/2; coincident points give 0/0, which is NaN and comes
		    // back as NaN.
		    double val = Math.Atan(y / x);
		    if (x < 0 && y < 0) // - - 3сч
			    return Math.PI + val;
		    if (x < 0) // - + 2 ч
			    return Math.PI + val;
		    if (y < 0) // + - 4 ч
			    return 2 * Math.PI + val;
		    return val;
	    }

	    /// <summary>
	    /// Возвращает угол, образованный двумя точками - начальной spoint и конечной epoint
	    /// </summary>
	    /// <param name="spoint">Начальная точка</param>
	    /// <param name="epoint">Конечная точка</param>
	    public static double Angle(Point2d spoint, Point2d epoint)
	    {
		    // Same quadrant logic as the Point3d overload, so both give the same bearing for
		    // points with equal X and Y.
		    double x = epoint.X - spoint.X;
		    double y = epoint.Y - spoint.Y;
		    double val = Math.Atan(y / x);
		    if (x < 0 && y < 0) // - -
			    return Math.PI + val;
		    if (x < 0) // - +
			    return Math.PI + val;
		    if (y < 0) // + -
			    return 2 * Math.PI + val;
		    return val;
	    }

	    /// <summary>
	    /// Возвращает точку в 3-х мерном пространстве, приведенную к плоскости XY
	    /// </summary>
	    /// <param name="point">Исходная точка</param>
	    public static Point3d XYZ2XY(Point3d point)
	    {
		    // Used by the arc helpers so that distances and angles ignore elevation.
		    return new Point3d(point.X, point.Y, 0);
	    }

	    /// <summary>
	    /// Возвращает точку точку в 3-х мерном пространстве
	    /// </summary>
	    /// <param name="point">Исходная точка XY</param>
	    /// <param name="Z">Z-координата</param>
	    public static Point3d XY2XYZ(Point3d point, double Z)
	    {
		    // Keeps X and Y of point and replaces its Z; the Z that point carried is discarded.
		    return new Point3d(point.X, point.Y, Z);
	    }

	    /// <summary>
	    /// Находит точку пересечения прямых pnt1-pnt2 и pnt3-pnt4 в плоскости XY
	    /// </summary>
	    /// <param name="pntInt">Точка пересечения</param>
	    /// <returns>false, если прямые параллельны</returns>
	    public static bool Inters(Point3d pnt1, Point3d pnt2, Point3d pnt3, Point3d pnt4, out Point3d pntInt)
	    {
		    // Intersects the infinite lines through the two point pairs, not the segments, and
		    // ignores every Z; KAB is the 2×2 determinant of the two direction vectors and is zero
		    // when they are parallel or when a pair is a single point.
		    double A1 = pnt1.X;
		    double B1 = pnt1.Y;

		    double A2 = pnt2.X;
		    double B2 = pnt2.Y;

		    double A3 = pnt3.X;
		    double B3 = pnt3.Y;

		    double A4 = pnt4.X;
		    double B4 = pnt4.Y;

		    double KAB = (A1 - A2) * (B3 - B4) - (B1 - B2) * (A3 - A4);
		    // Only an exact zero is rejected, so nearly parallel lines still return true with a
		    // very distant point; on false pntInt is the origin.
		    if (KAB == 0)
		    {
			    pntInt = new Point3d();
			    return false;
		    }

		    // Determinant form of the intersection. Example: (0,0)-(2,2) and (0,2)-(2,0) give KAB
		    // = −8, A1*B2−B1*A2 = 0 and A3*B4−B3*A4 = −4, so t1 = (0−8)/−8 = 1 and t2 = 1, the
		    // point (1,1,0).
		    double t1 = ((A3 - A4) * (A1 * B2 - B1 * A2) - (A1 - A2) * (A3 * B4 - B3 * A4)) / KAB;
		    double t2 = ((B3 - B4) * (A1 * B2 - B1 * A2) - (B1 - B2) * (A3 * B4 - B3 * A4)) / KAB;
		    pntInt = new Point3d(t1, t2, 0);
		    return true;
	    }

	    /// <summary>
	    /// Находит точку пересечения прямых pnt1-pnt2 и pnt3-pnt4
	    /// </summary>
	    /// <param name="pntInt">Точка пересечения</param>
	    /// <returns>false, если прямые параллельны</returns>
	    public static bool Inters(Point2d pnt1, Point2d pnt2, Point2d pnt3, Point2d pnt4, out Point2d pntInt)
	    {
		    // 2D twin of the Point3d overload with identical arithmetic; smArc3Pnts calls the
		    // Point3d version.
		    double A1 = pnt1.X;
		    double B1 = pnt1.Y;

		    double A2 = pnt2.X;
		    double B2 = pnt2.Y;

		    double A3 = pnt3.X;
		    double B3 = pnt3.Y;

		    double A4 = pnt4.X;
		    double B4 = pnt4.Y;

		    double KAB = (A1 - A2) * (B3 - B4) - (B1 - B2) * (A3 - A4);
		    if (KAB == 0)
		    {
			    pntInt = new Point2d();
			    return false;
		    }

		    double t1 = ((A3 - A4) * (A1 * B2 - B1 * A2) - (A1 - A2) * (A3 * B4 - B3 * A4)) / KAB;
		    double t2 = ((B3 - B4) * (A1 * B2 - B1 * A2) - (B1 - B2) * (A3 * B4 - B3 * A4)) / KAB;
		    pntInt = new Point2d(t1, t2);
		    return true;
	    }

	    /// <summary>
	    /// Возвращает точку профиля по пикетажу и отметке относительно базовой точки
	    /// </summary>
	    public static Point3d profilePoint(Point3d basePt, double verticalEx, double fromStation, double toStation, double fromElevation, double toElevation, double ang)
	    {
		    // Walks from basePt along ang by the station difference, then along the screen
		    // vertical by the elevation difference times verticalEx. VIEWTWIST is read so the
		    // vertical step stays upright on a twisted view: dComp is π/2 minus the twist,
		    // normalized. Example: basePt (0,0), ang 0, stations 100 to 150, elevations 10 to 12,
		    // verticalEx 10 and no twist give (50, 20) with basePt's Z.
		    Point3d pnt = new Point3d();
		    double viewTwist = (double)Bricscad.ApplicationServices.Application.GetSystemVariable("VIEWTWIST");
		    double dComp = SMMath.NormR(Math.PI / 2 - viewTwist);

		    pnt = SMPoints.Polar(basePt, ang, toStation - fromStation);
		    pnt = SMPoints.Polar(pnt, dComp, (toElevation - fromElevation) * verticalEx);
		    return pnt;
	    }
    }

    /// <summary>
    /// класс математических функций
    /// </summary>
    public class SMMath
    {
    #region Struct

	// Struct ArcData
	public class ArcData
	    {
	    /// <summary>
	    /// Plain holder of arc data; the constructor sets the points to the origin, the numbers to
	    /// zero and direction to true.
	    /// </summary>
	    public Point3d midPnt;
	    public Point3d radPnt;
	    public double radius;
	    public double midAng;
	    public bool direction; // "1" - по часовой, "0" - против часовой

	    public ArcData()
		    {
		    midPnt = new Point3d();
		    radPnt = new Point3d();
		    radius = 0;
		    midAng = 0;
		    direction = true;
		    }
	    } // Struct ArcData

	// Struct Bulge2Arc
	public class Bulge2Arc
	    {
	    /// <summary>
	    /// Result of smBulge2Arc: delta is the swept angle in radians, tangent is 0 for sweeps of π
	    /// or more, and the Alt fields are the linear values multiplied by DIMALTF. radPnt and
	    /// midPnt lie at Z 0.
	    /// </summary>
	    public double delta;
	    public double radius;
	    public double length;
	    public double tangent;
	    public double chordLength;
	    public double chordBearing;
	    public Point3d radPnt;
	    public double radiusAlt;
	    public double lengthAlt;
	    public double tangentAlt;
	    public double chordLengthAlt;
	    public Point3d midPnt;

		    public Bulge2Arc()
		    {
		    delta = 0;
		    radius = 0;
		    length = 0;
		    tangent = 0;
		    chordLength = 0;
		    chordBearing = 0;
		    radPnt = new Point3d();
		    radiusAlt = 0;
		    lengthAlt = 0;
		    tangentAlt = 0;
		    chordLengthAlt = 0;
		    midPnt = new Point3d();
		    }
	    } // Struct Bulge2Arc

	//Struct Arc2Bulge
	public class Arc2Bulge
	    {
	    /// <summary>
	    /// Holder for a chord's end points and its bulge; every field starts at the origin or zero.
	    /// </summary>
	    public Point3d stPnt;
	    public Point3d edPnt;
	    public double bulge;

		    public Arc2Bulge()
		    {
		    stPnt = new Point3d();
		    edPnt = new Point3d();
		    bulge = 0;
		    }
	    } // Struct Arc2Bulge

	//Struct Arc3Pnts
	public class Arc3Pnts
	    {
	    /// <summary>
	    /// Result of smArc3Pnts: the circle center and the end points ordered so the arc runs
	    /// counterclockwise from stPnt to edPnt; all three stay at the origin when no center is
	    /// found.
	    /// </summary>
	    public Point3d stPnt;
	    public Point3d radPnt;
	    public Point3d edPnt;

		    public Arc3Pnts()
		    {
		    stPnt = new Point3d();
		    radPnt = new Point3d();
		    edPnt = new Point3d();
		    }
	    } // Struct Arc3Pnts

    #endregion Struct

    #region Angle

	/// <summary>
	/// Возвращает радианную меру угла ( радианы ) по градусной мере ( градусы )
	/// </summary>
	public static double DTR(double angle)
	    {
	    return Math.PI * (angle / 180);
	    }

	/// <summary>
	/// Возвращает градусную меру угла ( градусы ) по радианной мере ( радианы )
	/// </summary>
	public static double RTD(double angle)
	    {
	    return angle * 180 / Math.PI;
	    }

	/// <summary>
	/// Производит нормализацию угла ( радианы )
	/// </summary>
	/// <param name="angle">Угол ( радианы )</param>
	public static double NormR(double angle)
	    {
	    // Brings a finite angle into [0, 2π) by adding or subtracting 2π once per recursive call,
	    // so an input many turns out recurses once per turn (about 16 calls for 100 radians).
	    // Example: −π/2 becomes 3π/2 and exactly 2π becomes 0. NaN fails both tests and is
	    // returned as NaN.
	    if (angle < 0) // для отрицательных углов
		return NormR(angle + Math.PI * 2);
	    if (angle >= Math.PI * 2) // для углов больше 360 градусов
		return NormR(angle - Math.PI * 2);
	    return angle;
	    }

	/// <summary>
	/// Возвращает угол, удобный для чтения текста с учетом VIEWTWIST ( радианы )
	/// </summary>
	/// <param name="angle">Угол ( радианы )</param>
	public static double LATR(double angle)
	    {
	    // The angle plus VIEWTWIST is the text's on-screen direction; if that lies strictly
	    // between 100° and 280° the text would read upside down, so it is turned by π. The 10°
	    // shift moves both cut-off lines counterclockwise, so with no twist 95° is kept, 120°
	    // becomes 300° and 275° becomes 95°.
	    double viewTwist = (double)Bricscad.ApplicationServices.Application.GetSystemVariable("VIEWTWIST");
	    angle = NormR(angle);
	    double ang10 = DTR(10);
	    if (NormR(angle + viewTwist) <= Math.PI / 2 + ang10 || NormR(angle + viewTwist) >= Math.PI * 1.5 + ang10)
		return angle;
	    return NormR(angle + Math.PI);
	    }

	/// <summary>
	/// Возвращает угол от sangle до eangle против часовой ( радианы )
	/// </summary>
	/// <param name="sangle">Угол ( радианы )</param>
	/// <param name="eangle">Угол ( радианы )</param>
	public static double AATR(double sangle, double eangle)
	    {
	    // Counterclockwise sweep from sangle to eangle; both inputs must be in [0, 2π) for the
	    // result to land there too. Equal angles give 0, not a full turn. Example: 350° to 10°
	    // takes the second branch and yields 360 + 10 − 350 = 20°.
	    if (sangle < eangle)
		return eangle - sangle;
	    if (eangle < sangle)
		return (2 * Math.PI) + eangle - sangle;
	    return 0;
	    }

	/// <summary>
	/// Округляем угол до ближайшей минуты - Округляем вверх >30
	/// </summary>
	/// <param name="ang">Угол ( радианы )</param>
	public static double RTRnd(double ang)
	    {
	    // Splits the normalized angle into whole degrees d, whole minutes m and seconds s, then
	    // rounds by AUPREC: 0 rounds to whole degrees using the minutes, 1 and 2 round to whole
	    // minutes using the seconds, and higher values keep seconds rounded to AUPREC − 4
	    // decimals. Example: 30.5125° gives d 30, m 30, s 45; AUPREC 0 returns 31°, AUPREC 2
	    // returns 30°31′.
	    ang = RTD(NormR(ang));
	    double d = Fix(ang, 0);
	    double m = (ang - d) * 60;
	    double s = (m - Fix(m, 0)) * 60;
	    m = Fix(m, 0);

	    // AUPREC comes back boxed as a short, so it is unboxed as short before widening to int.
	    int auprec = (short)Bricscad.ApplicationServices.Application.GetSystemVariable("AUPREC");
	    if (auprec == 0)
		{
		if (30 <= m)
		    return DTR(d + 1);
		else
		    return DTR(d);
		}

	    if (auprec <= 2)
		{
		if (30 <= s)
		    m++;
		// Rounding the seconds up can reach 60 minutes, which carries into the degree.
		if (60 == m)
		    {
		    d++;
		    m = 0;
		    }
		return DTR(d + (m / 60));
		}

	    // With AUPREC 4 the seconds are rounded to whole seconds, with 5 to tenths, and so on;
	    // mapping 3 to 4 keeps the precision from becoming −1, which Round would treat as rounding
	    // seconds to tens.
	    if (3 == auprec)
		auprec = 4;
	    return DTR(d + (m + Round(s, auprec - 4) / 60) / 60);
	    }

    #endregion Angle

    #region General Math Functions

	/// <summary>
	/// Проверяет близость 2-х чисел с точностью fuzz ( эпсилон ).
	/// </summary>
	/// <param name="dbl1">Число 1</param>
	/// <param name="dbl2">Число 2</param>
	/// <param name="fuzz">Эпсилон - окрестность</param>
	/// <returns>true, если числа равны, false в иных случаях</returns>
	public static bool smEqual(double dbl1, double dbl2, double fuzz)
	    {
	    // Inclusive test: a difference exactly equal to fuzz counts as equal.
	    double dif = Math.Abs(dbl1 - dbl2);
	    return (dif <= fuzz);
	    }

	/// <summary>
	/// Округление - pecision - точность округления после запятой
	/// </summary>
	/// <param name="number">Значение для округления</param>
	/// <param name="precision">Точность округления, количество знаков после запятой</param>
	public static double Round(double number, int precision)
	    {
	    // A negative precision rounds to tens, hundreds and so on by scaling down, rounding and
	    // scaling back: Round(1234, −2) goes 12.34 → 12 → 1200. Math.Round rounds midpoints to
	    // even by default, so Round(2.5, 0) is 2 and Round(1250, −2) is 1200; a positive precision
	    // above 15 makes Math.Round throw.
	    double m = Math.Pow(10.0, (double)Math.Abs(precision));
	    double prep = 0.0;
	    double round = 0.0;

	    if (precision < 0)
		{
		prep = number / m;
		round = Math.Round(prep, 0);
		return round * m;
		}
	    return Math.Round(number, precision);
	    }

	/// <summary>
	/// Округление до меньшего целого - pecision - точность округления после запятой
	/// </summary>
	/// <param name="number">Значение для округления</param>
	/// <param name="precision">Точность округления, количество знаков после запятой</param>
	public static double Fix(double number, int precision)
	    {
	    // Truncates toward zero at the given number of decimals, so negative numbers move up:
	    // Fix(3.789, 2) is 3.78 and Fix(−3.789, 2) is −3.78. A negative precision truncates to
	    // tens, hundreds and so on: Fix(1299, −2) is 1200.
	    double m = Math.Pow(10.0, (double)Math.Abs(precision));
	    double prep = 0.0;
	    double round = 0.0;
	    double val = 0.0;
	    if (precision < 0)
		{
		prep = number / m;
		round = Math.Truncate(prep);
		return round * m;
		}
	    else if (precision == 0)
		{
		return Math.Truncate(number);
		}

	    // Only the fractional part is scaled by m and truncated, which keeps the integer part out
	    // of the multiplication.
	    prep = Math.Truncate(number);
	    round = (number - prep);
	    val = Math.Truncate(round * m);
	    val = val / m;
	    return (prep + val);
	    }

	/// <summary>
	/// Возвращает 0, если число после округления целое, иначе precision.
	/// </summary>
	/// <param name="num">Округляемое число</param>
	/// <param name="precision">Точность округления</param>
	public static int NumDP(double num, int precision)
	    {
	    // Rounds first, then reports 0 if the rounded value is within 10^(−1−precision) of its
	    // floor, else precision; above 8 decimals the tolerance stays at 1e−9. Example:
	    // NumDP(2.004, 2) rounds to 2.00, lies within 0.001 of 2 and returns 0, while NumDP(2.5,
	    // 2) returns 2.
	    double num1 = Round(num, precision);
	    double dEpsilon;
	    if (precision > 8)
		dEpsilon = 1.0e-9;
	    else
		dEpsilon = Math.Pow(10.0, (double)(-1 - precision));

	    double floor = Math.Floor(num1);
	    if (smEqual(num1, floor, dEpsilon))
		return 0;
	    else
		return precision;
	    }

	/// <summary>
	/// Возвращает максимальное значений для последовательности чисел.
	/// </summary>
	/// <param name="nums">Последовательность чисел</param>
	public static double smMax(params double[] nums)
	    {
	    // Starting from double.MinValue means an empty argument list returns double.MinValue;
	    // Math.Max returns NaN when either operand is NaN, so one NaN makes the result NaN.
	    double max = double.MinValue;
	    for (int i = 0; i < nums.Length; i++)
		{
		max = Math.Max(max, nums[i]);
		}
	    return max;
	    }

	/// <summary>
	/// Нахожит угол между двумя точками в текущей коооринатной системе ( радианы )
	/// </summary>
	/// <param name="pt1">Точка 1</param>
	/// <param name="pt2">Точка 2</param>
	public static double smAngle(Point3d pt1, Point3d pt2)
	    {
	    double dAngle = 0.0;

	    // The vector from pt1 to pt2 is measured on the XY plane of the current UCS, so its
	    // component along the UCS Z axis plays no part. Unlike SMPoints.Angle, this reads editor
	    // state from the active document.
	    Matrix3d m = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
	    CoordinateSystem3d cs3d = m.CoordinateSystem3d;
	    Plane p = new Plane(cs3d.Origin, cs3d.Xaxis, cs3d.Yaxis);

	    //Вычисляем спроецированный на Plane угол между векторами
	    dAngle = ((pt2 - pt1)).AngleOnPlane(p);

	    return dAngle;
	    }

	/// <summary>
	/// Конвертация ulong в double
	/// </summary>
	/// <param name="val">ulong значение</param>
	public static double smUlongToDouble(ulong val)
	    {
	    // Goes through the decimal text form; values above 2^53 can't all be held exactly in a
	    // double and come back rounded to a nearby representable value.
	    string str = val.ToString();
	    double dVal = Convert.ToDouble(str);
	    return dVal;
	    }

    #endregion General Math Functions

    #region Arc Math Functions

	/// <summary>
	/// Возвращает структуру с информацией о дуге
	/// </summary>
	/// <param name="stPnt">Стартовая точка</param>
	/// <param name="edPnt">Конечная точка</param>
	/// <param name="bulge">Bulge</param>
	public static Bulge2Arc smBulge2Arc(Point3d stPnt, Point3d edPnt, double bulge, bool round)
	    {
	    // The bulge sign picks the turning direction, positive meaning counterclockwise from stPnt
	    // to edPnt. With round set, the center-to-end angles pass through RTRnd, so delta, length
	    // and midPnt follow the AUPREC-rounded angles.
	    Bulge2Arc st = new Bulge2Arc();

	    // Только для плоскости XOY
	    stPnt = SMPoints.XYZ2XY(stPnt);
	    edPnt = SMPoints.XYZ2XY(edPnt);

	    // расстояние между точками
	    double chordLength = stPnt.DistanceTo(edPnt);

	    // угол между точками
	    double chordBearing = SMPoints.Angle(stPnt, edPnt);

	    // dist is the sagitta, the height of the arc over its chord: |bulge| times half the chord,
	    // and rad follows from chord c and sagitta s as (c² + 4s²)/(8s). Example: (0,0) to (2,0)
	    // with bulge 1 gives dist 1 and rad 1, a half circle. A zero bulge makes dist 0, so rad
	    // divides by zero and the results are not finite.
	    double dist = Math.Abs(bulge * chordLength / 2);
	    double rad = (((chordLength * chordLength) + (4 * dist * dist)) / (8 * dist));

	    // Середина стартовой и конечной точек
	    Point3d mPnt = SMPoints.Polar(stPnt, chordBearing, chordLength / 2);

	    // Радиальная точка
	    Point3d radPnt = new Point3d();
	    // The center lies on the chord's perpendicular through its midpoint, rad − dist away. dist
	    // − rad is negative for arcs under half a circle, and the negative distance flips the
	    // direction: a positive bulge puts the center left of the chord, a negative one right;
	    // past half a circle the sign turns and the center crosses the chord. In the half-circle
	    // example dist − rad is 0 and the center is (1,0).
	    if (0 < bulge)
		radPnt = SMPoints.Polar(mPnt, chordBearing - SMMath.DTR(90), dist - rad);
	    else
		radPnt = SMPoints.Polar(mPnt, chordBearing + SMMath.DTR(90), dist - rad);

	    double stAngle = round ? SMMath.RTRnd(SMPoints.Angle(radPnt, stPnt)) : SMPoints.Angle(radPnt, stPnt);
	    double edAngle = round ? SMMath.RTRnd(SMPoints.Angle(radPnt, edPnt)) : SMPoints.Angle(radPnt, edPnt);
	    // delta is the counterclockwise sweep from start to end for positive bulges and from end
	    // to start for negative ones, so it is the arc's own sweep either way; midPnt sits half
	    // that sweep past whichever end the sweep starts from.
	    double angle = bulge > 0 ? SMMath.AATR(stAngle, edAngle) : SMMath.AATR(edAngle, stAngle);

	    //Получаем средину дуги
	    Point3d midPnt = 0 < bulge ? SMPoints.Polar(radPnt, stAngle + angle / 2, rad) : SMPoints.Polar(radPnt, edAngle + angle / 2, rad);

	    // длина дуги
	    double arcLen = angle * rad;

	    // тангенс
	    double tan = 0;
	    // The tangent length r·tan(Δ/2) grows without bound as Δ nears π, so sweeps within 1e−8 of
	    // π, and larger ones, report 0.
	    if (SMMath.smEqual(angle, Math.PI, 0.00000001))
		tan = 0;
	    else if (angle < Math.PI)
		tan = rad * Math.Tan(angle / 2);
	    else
		tan = 0;

	    // Alt Dimensions
	    double da = (double)Bricscad.ApplicationServices.Application.GetSystemVariable("DIMALTF");
	    // DIMALTF is the alternate-units scale factor; the Alt values are the same lengths
	    // multiplied by it.
	    double radAlt = rad * da;
	    double lenAlt = arcLen * da;
	    double cLenAlt = chordLength * da;
	    double tanAlt = angle < Math.PI ? radAlt * Math.Tan(angle / 2) : 0;

	    st.delta = angle;
	    st.radius = rad;
	    st.length = arcLen;
	    st.tangent = tan;
	    st.chordLength = chordLength;
	    st.chordBearing = chordBearing;
	    st.radPnt = radPnt;
	    st.radiusAlt = radAlt;
	    st.lengthAlt = lenAlt;
	    st.tangentAlt = tanAlt;
	    st.chordLengthAlt = cLenAlt;
	    st.midPnt = midPnt;

	    return st;
	    }

	public static Arc3Pnts smArc3Pnts(Point3d stPnt, Point3d midPnt, Point3d edPnt)
	    {
	    // Finds the circle through three points as the intersection of the perpendicular bisectors
	    // of stPnt–midPnt and midPnt–edPnt, then orders the ends so the arc runs counterclockwise.
	    // Z is dropped from all three first, and midPnt only serves to locate the center and
	    // decide the order.
	    Arc3Pnts ar3pnts = new Arc3Pnts();

	    // Только для плоскости XOY
	    stPnt = SMPoints.XYZ2XY(stPnt);
	    midPnt = SMPoints.XYZ2XY(midPnt);
	    edPnt = SMPoints.XYZ2XY(edPnt);

	    // Direction arc participant
	    double ang1 = SMPoints.Angle(stPnt, midPnt);
	    double ang2 = SMPoints.Angle(midPnt, edPnt);

	    // Find center
	    double ang3 = 0;
	    Point3d p1 = SMPoints.Polar(stPnt, ang1, (stPnt.DistanceTo(midPnt) / 2));
	    // p2 and p4 only give each bisector its direction: Inters works on infinite lines, so the
	    // length 100 has no effect on the center found.
	    Point3d p2 = SMPoints.Polar(p1, ang1 + (Math.PI / 2), 100);

	    Point3d p3 = SMPoints.Polar(midPnt, ang2, (midPnt.DistanceTo(edPnt) / 2));
	    Point3d p4 = SMPoints.Polar(p3, ang2 + (Math.PI / 2), 100);

	    Point3d radPnt = new Point3d();
	    // Collinear points give parallel bisectors; Inters then returns false and every field of
	    // the result stays at the origin.
	    bool res = SMPoints.Inters(p1, p2, p3, p4, out radPnt);
	    if (res)
		{
		// Find stPnt and edPnt
		ang1 = SMPoints.Angle(radPnt, stPnt);
		ang2 = SMPoints.Angle(radPnt, midPnt);
		ang3 = SMPoints.Angle(radPnt, edPnt);

		// With the center known, the counterclockwise sweeps st→mid and mid→end add up to st→end
		// only when the three points run counterclockwise; otherwise they exceed it and the ends
		// are swapped. Example: (1,0), (0,1), (−1,0) around the origin give π/2 + π/2 = π and are
		// kept, while the reverse order gives 3π/2 + 3π/2 against π and is swapped.
		double da1 = AATR(ang1, ang2);
		double da2 = AATR(ang2, ang3);
		double da3 = AATR(ang1, ang3);
		// Если da1 + da2 = da3 тогда stPnt = stPnt
		if (SMMath.smEqual(da1 + da2, da3, 0.0001))
		    {
		    ar3pnts.stPnt = stPnt;
		    ar3pnts.edPnt = edPnt;
		    ar3pnts.radPnt = radPnt;
		    }
		// Если da1 + da2 > da3 тогда stPnt = edPnt
		else
		    {
		    ar3pnts.stPnt = edPnt;
		    ar3pnts.edPnt = stPnt;
		    ar3pnts.radPnt = radPnt;
		    }
		}

	    return ar3pnts;
	    }
	#endregion Arc Math Functions

    } // Class SMMath

    /// <summary>
    /// AutoLISP-callable functions for vertical alignment views; each takes the view's handle as a
    /// hexadecimal string, writes argument and runtime errors to the command line and then returns
    /// null or false.
    /// </summary>
    internal class SMVerticalAlignment
    {
	[LispFunction("smGetVAAlignmentViewName")]
	public ResultBuffer smGetVAAlignmentName(ResultBuffer resBuf)
	    {
	    // Argument checks mimic LISP error messages; exactly one text argument is required, and a
	    // null resBuf is treated as no arguments.
	    Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
	    Bricscad.EditorInput.Editor ed = doc.Editor;
	    Teigha.DatabaseServices.Database blkDb = doc.Database;

	    if (resBuf == null)
		{
		ed.WriteMessage("\n; error: too few arguments ");
		return null;
		}
	    TypedValue[] args = resBuf.AsArray();
	    if (args.Length < 1)
		{
		ed.WriteMessage("\n; error: too few arguments ");
		return null;
		}
	    if (args.Length > 1)
		{
		ed.WriteMessage("\n; error: too many arguments ");
		return null;
		}
	    if (args[0].TypeCode != (int)LispDataType.Text)
		{
		ed.WriteMessage("\n; error: bad argument type: stringp " + Convert.ToString(args[0].Value) + " ");
		return null;
		}
	    string aName = Convert.ToString(args[0].Value);

	    try
		{
		using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
		    {
		    // Text that is not hexadecimal makes Convert.ToInt64 throw FormatException, which the
		    // catch below reports before returning nil.
		    long alId_LD = Convert.ToInt64(aName, 16);
		    Handle aHand = new Handle(alId_LD);
		    ObjectId aId = blkDb.GetObjectId(false, aHand, 0);
		    DBObject aObj = tr.GetObject(aId, OpenMode.ForRead);

		    string name = "";
		    // Any other object type leaves name empty, and the function returns nil after
		    // committing the read-only transaction.
		    if (aObj is AlignmentViewVertical)
			{
			AlignmentViewVertical avv = (AlignmentViewVertical)tr.GetObject(aId, OpenMode.ForRead);
			ObjectId baseAl = avv.BaseHorizontalAlignment;
			AlignmentHorizontal alH = (AlignmentHorizontal)tr.GetObject(baseAl, OpenMode.ForRead);
			name = alH.Name;
			}

		    tr.Commit();

		    if (name == "" || name == null)
			return null;

		    // Returns the name of the horizontal alignment the view is based on as a single text
		    // value.
		    ResultBuffer bA = new ResultBuffer();
		    bA.Add(new TypedValue((int)LispDataType.Text, name));
		    return bA;
		    }
		}
	    catch (System.Exception ex)
		{
		ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
		return null;
		}
	    }


	[LispFunction("smGetVAAlignmentViewHandle")]
	public string smGetVAAlignmentViewHandle(ResultBuffer resBuf)
	    {
	    Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
	    Bricscad.EditorInput.Editor ed = doc.Editor;
	    Teigha.DatabaseServices.Database blkDb = doc.Database;

	    if (resBuf == null)
		{
		ed.WriteMessage("\n; error: too few arguments ");
		return null;
		}
	    TypedValue[] args = resBuf.AsArray();
	    if (args.Length < 1)
		{
		ed.WriteMessage("\n; error: too few arguments ");
		return null;
		}
	    if (args.Length > 1)
		{
		ed.WriteMessage("\n; error: too many arguments ");
		return null;
		}
	    if (args[0].TypeCode != (int)LispDataType.Text)
		{
		ed.WriteMessage("\n; error: bad argument type: stringp " + Convert.ToString(args[0].Value) + " ");
		return null;
		}
	    string aName = Convert.ToString(args[0].Value);

	    try
		{
		using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
		    {
		    // Same lookup as above, but the result is the base horizontal alignment's handle; the
		    // default Handle doubles as the not-found marker checked after commit.
		    long alId_LD = Convert.ToInt64(aName, 16);
		    Handle aHand = new Handle(alId_LD);
		    Handle hand = new Handle();
		    ObjectId aId = blkDb.GetObjectId(false, aHand, 0);
		    DBObject aObj = tr.GetObject(aId, OpenMode.ForRead);

		    if (aObj is AlignmentViewVertical)
			{
			AlignmentViewVertical avv = (AlignmentViewVertical)tr.GetObject(aId, OpenMode.ForRead);
			ObjectId base_al_id = avv.BaseHorizontalAlignment;
			AlignmentHorizontal base_al = (AlignmentHorizontal)tr.GetObject(base_al_id, OpenMode.ForRead);
			hand = base_al.Handle;
			}

		    tr.Commit();

		    if (hand == new Handle())
			return null;

		    // Handle.ToString gives the hexadecimal form, so the result can be passed back into
		    // these functions.
		    return hand.ToString();
		    }
		}
	    catch (System.Exception ex)
		{
		ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
		return null;
		}
	    }


	// (smGetVAAlignmentViewData "32CB71")
	[LispFunction("smGetVAAlignmentViewData")]
	public ResultBuffer smGetVAAlignmentViewData(ResultBuffer resBuf)
	    {
	    Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
	    Bricscad.EditorInput.Editor ed = doc.Editor;
	    Teigha.DatabaseServices.Database blkDb = doc.Database;

	    if (resBuf == null)
		{
		ed.WriteMessage("\n; error: too few arguments ");
		return null;
		}
	    TypedValue[] args = resBuf.AsArray();
	    if (args.Length < 1)
		{
		ed.WriteMessage("\n; error: too few arguments ");
		return null;
		}
	    if (args.Length > 1)
		{
		ed.WriteMessage("\n; error: too many arguments ");
		return null;
		}
	    if (args[0].TypeCode != (int)LispDataType.Text)
		{
		ed.WriteMessage("\n; error: bad argument type: stringp " + Convert.ToString(args[0].Value) + " ");
		return null;
		}
	    string aName = Convert.ToString(args[0].Value);

	    try
		{
		using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
		    {
		    // rHAlId stays ObjectId.Null unless the object is a vertical view, and serves as the
		    // found flag checked after commit.
		    long alId_LD = Convert.ToInt64(aName, 16);
		    Handle aHand = new Handle(alId_LD);

		    ObjectId aId = blkDb.GetObjectId(false, aHand, 0);
		    DBObject aObj = tr.GetObject(aId, OpenMode.ForRead);

		    string name = "";
		    double startsta = 0.0;
		    double endsta = 0.0;
		    double startelevation = 0.0;
		    double endelevation = 0.0;
		    Point3d lBPnt = new Point3d();
		    Point3d uTPnt = new Point3d();
		    double havScale = 0.0;
		    double vScale = 0.0;
		    int hPr = 0;
		    ObjectId rHAlId = ObjectId.Null;

		    if (aObj is AlignmentViewVertical)
			{
			AlignmentViewVertical avv = (AlignmentViewVertical)tr.GetObject(aId, OpenMode.ForRead);
			ObjectId base_al_id = avv.BaseHorizontalAlignment;
			AlignmentHorizontal base_al = (AlignmentHorizontal)tr.GetObject(base_al_id, OpenMode.ForRead);
			name = base_al.Name;

			vScale = avv.VerticalScale;
			havScale = avv.HorizontalScale;
			startsta = 0;
			// Stations run from 0 to the view length, and the top elevation converts the view's
			// drawing height back to elevation units by dividing by the vertical scale. Example:
			// base elevation 100, height 50 and vertical scale 10 give endelevation 105.
			endsta = avv.Length;
			startelevation = avv.BaseElevation;
			double height = avv.Height;
			endelevation = startelevation + (height / vScale);

			// Casting the nullable bounds throws InvalidOperationException when the view has none,
			// and the catch below then returns nil.
			Extents3d? e = avv.Bounds;
			Extents3d ex = (Extents3d)e;

			lBPnt = ex.MinPoint;
			uTPnt = ex.MaxPoint;
			hPr = 0;
			rHAlId = aId;
			}

		    tr.Commit();

		    if (rHAlId == ObjectId.Null)
			return null;

		    // формируем список данных вида профиля
		    ResultBuffer retvalue = new ResultBuffer();
		    // LISP callers depend on this fixed order: start station, end station, top elevation,
		    // base elevation, vertical scale, hPr (always 0), horizontal scale, lower-left corner,
		    // upper-right corner; the top elevation comes before the base.
		    retvalue.Add(new TypedValue((int)LispDataType.ListBegin));
		    retvalue.Add(new TypedValue((int)LispDataType.Double, startsta));
		    retvalue.Add(new TypedValue((int)LispDataType.Double, endsta));
		    retvalue.Add(new TypedValue((int)LispDataType.Double, endelevation));
		    retvalue.Add(new TypedValue((int)LispDataType.Double, startelevation));
		    retvalue.Add(new TypedValue((int)LispDataType.Double, vScale));
		    retvalue.Add(new TypedValue((int)LispDataType.Int32, hPr));
		    retvalue.Add(new TypedValue((int)LispDataType.Double, havScale));
		    retvalue.Add(new TypedValue((int)LispDataType.Point3d, lBPnt));
		    retvalue.Add(new TypedValue((int)LispDataType.Point3d, uTPnt));
		    retvalue.Add(new TypedValue((int)LispDataType.ListEnd));
		    return retvalue;
		    }
		}
	    catch (System.Exception ex)
		{
		ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
		return null;
		}
	    }

	[LispFunction("smSetVAAlignmentViewBase")]
	public bool smSetVAAlignmentViewBase(ResultBuffer resBuf)
	    {
	    // Takes a handle plus up to two optional numbers, base elevation and then height; either
	    // number may be nil to leave that property unchanged, and Int16 and Double are accepted.
	    Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
	    Bricscad.EditorInput.Editor ed = doc.Editor;
	    Teigha.DatabaseServices.Database blkDb = doc.Database;

	    if (resBuf == null)
		{
		ed.WriteMessage("\n; error: too few arguments ");
		return false;
		}
	    TypedValue[] args = resBuf.AsArray();
	    if (args.Length < 1)
		{
		ed.WriteMessage("\n; error: too few arguments ");
		return false;
		}
	    if (args.Length > 3)
		{
		ed.WriteMessage("\n; error: too many arguments ");
		return false;
		}
	    if (args[0].TypeCode != (int)LispDataType.Text)
		{
		ed.WriteMessage("\n; error: bad argument type: stringp " + Convert.ToString(args[0].Value) + " ");
		return false;
		}
	    // Only type codes are checked here; the values are converted after every check has passed.
	    if (args.Length > 1)
		{
		short code1 = args[1].TypeCode;
		if (code1 != (int)LispDataType.Int16 && code1 != (int)LispDataType.Double && code1 != (int)LispDataType.Nil)
		    {
		    ed.WriteMessage("\n; error: bad argument type: numberp " + Convert.ToString(args[1].Value) + " ");
		    return false;
		    }
		}
	    if (args.Length > 2)
		{
		short code2 = args[2].TypeCode;
		if (code2 != (int)LispDataType.Int16 && code2 != (int)LispDataType.Double && code2 != (int)LispDataType.Nil)
		    {
		    ed.WriteMessage("\n; error: bad argument type: numberp " + Convert.ToString(args[2].Value) + " ");
		    return false;
		    }
		}

	    string aName = Convert.ToString(args[0].Value);
	    double? baseElev = null;
	    double? gHeight = null;
	    if (args.Length > 1 && args[1].TypeCode != (int)LispDataType.Nil)
		baseElev = Convert.ToDouble(args[1].Value);
	    if (args.Length > 2 && args[2].TypeCode != (int)LispDataType.Nil)
		gHeight = Convert.ToDouble(args[2].Value);

	    try
		{
		using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
		    {
		    long alId_LD = Convert.ToInt64(aName, 16);
		    Handle aHand = new Handle(alId_LD);

		    ObjectId aId = blkDb.GetObjectId(false, aHand, 0);
		    DBObject aObj = tr.GetObject(aId, OpenMode.ForRead);

		    bool isSet = false;

		    if (aObj is AlignmentViewVertical)
			{
			// Reopens the same object for write in the same transaction, so the changes are saved
			// by the Commit below; isSet becomes true even when both numbers are nil and nothing
			// changes.
			AlignmentViewVertical aVv = (AlignmentViewVertical)tr.GetObject(aId, OpenMode.ForWrite);;

			if(baseElev != null)
			    aVv.BaseElevation = (double)baseElev;

			if(gHeight != null)
			    aVv.Height = (double)gHeight;

			isSet = true;
			}

		    // For an object that is not a vertical view nothing was written and false is returned.
		    tr.Commit();
		    return isSet;
		    }
		}
	    catch (System.Exception ex)
		{
		ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
		return false;
		}
	    }


    }
}

/*
 * Converts between camera pan/tilt angles and pixel positions on the camera image, in both
 * directions. ConvertDegToPixels projects an absolute direction onto the screen, and
 * ConvertPixelsToDeg inverts it by searching candidate directions around the camera axis, built
 * with quaternion rotations on a unit sphere, until one projects onto the clicked pixel. The
 * limits come from the constructor, the camera pose from SetCamParam, and the target from
 * SetClickXY and SetFlip. ConvertPixelsToDeg writes angle_pan and angle_tilt, which GetAnglePan
 * and GetAngleTilt then read, so the setters must run before the conversion and the getters after
 * it. Angles are integers in hundredths of a degree, and every stored tilt carries TILT_REVISION.
 */
using Selnevel.Common.NetWork.WVHttp;
using System;
using System.Windows;

namespace Angle.Tools
{
    public class PTOnScreen
    {
        /// <summary>
        /// Angles here are hundredths of a degree, so 36000 is one full turn and 18000 a half turn;
        /// this converts to and from the plain degrees the sphere helpers use.
        /// </summary>
        private const int RESOLUTION_PER_DEGREE = 100;
        private const int DELTA_CCD_Y = 0;
        private const int DELTA_CCD_Z = 0;
        /// <summary>
        /// Added to every tilt on the way in (limits and camera tilt) and removed only in
        /// GetAngleTilt, so all internal tilt comparisons happen in this shifted space.
        /// </summary>
        private const int TILT_REVISION = 9000;
        /// <summary>
        /// Fixed-point scale for sines, cosines and tangent ratios: 10000 stands for 1.0.
        /// </summary>
        private const int TAN_VALUE_PRECISION = 10000;
        private const int ATAN_VALUE_PRECISION = 1000;

        /// <summary>
        /// Extra pixel magnification applied in ConvertDegToPixels when image stabilization is on,
        /// picked in SetCamParam.
        /// </summary>
        private const double MAG_ISON1 = 1.2;
        private const double MAG_ISON2 = 2.0;

        private int img_width;
        private int img_height;
        private int img_center_x;
        private int img_center_y;
        /// <summary>
        /// Target pixel for ConvertPixelsToDeg; starts at the image centre and changes only through
        /// SetClickXY.
        /// </summary>
        private int click_x;
        private int click_y;
        private bool img_flip;
        /// <summary>
        /// Output of ConvertPixelsToDeg: pan in hundredths of a degree, tilt still including
        /// TILT_REVISION.
        /// </summary>
        private int angle_pan;
        private int angle_tilt;
        /// <summary>
        /// Camera pose, clamped to the limits by SetCamParam and zero until that call.
        /// </summary>
        private int cam_pan;
        private int cam_tilt;  // Tilt + TILT_REVISION
        /// <summary>
        /// ConvertDegToPixels treats this as the angle, in hundredths of a degree, that spans the
        /// image width.
        /// </summary>
        private int cam_zoom;
        private int cam_rotate;
        private int min_cam_pan;  // Pan
        private int max_cam_pan;  // Pan
        private int min_cam_tilt;  // Tilt + TILT_REVISION
        private int max_cam_tilt;  // Tilt + TILT_REVISION
        private int min_cam_rotate;
        private int max_cam_rotate;
        private int min_cam_zoom;
        private int max_cam_zoom;
        private int cam_wide_max;  // cam_zoom[Wide]

        /// <summary>
        /// Cosine threshold scaled by 10000; projected points whose dx is not above it are rejected
        /// during the search.
        /// </summary>
        private int dx_limit;  // cam_wide_max dx 

        /// <summary>
        /// Stays 0.0 until SetCamParam sets it, so that call must come before any conversion.
        /// </summary>
        private double mag;

        /// <summary>
        /// Takes hundredths of a degree and returns the sine times 10000, truncated toward zero;
        /// for example 1000 (10 degrees) gives 1736.
        /// </summary>
        private int Sin10000(int deg100)
        {
            return (int)(Math.Sin((double)deg100 * Math.PI / 18000.0) * 10000.0);
        }

        /// <summary>
        /// Same scaling as Sin10000; for example 1000 gives 9848.
        /// </summary>
        private int Cos10000(int deg100)
        {
            return (int)(Math.Cos((double)deg100 * Math.PI / 18000.0) * 10000.0);
        }

        /// <summary>
        /// Takes a tangent times 10000 and returns the angle in thousandths of a degree, since
        /// 180000/π is 1000·180/π; for example 1762 gives about 9992.
        /// </summary>
        private int ATan100000(int val10000)
        {
            return (int)(Math.Atan(val10000 / 10000.0) * 180000 / Math.PI);
        }

        /// <summary>
        /// コンストラクタ 
        /// </summary>
        /// <param name="imgSize">スクリーンのサイズ</param>
        /// <param name="minPan">Panの最小値</param>
        /// <param name="maxPan">Panの最大値</param>
        /// <param name="minTilt">Tiltの最小値</param>
        /// <param name="maxTilt">Tiltの最大値</param>
        /// <param name="minRotate">Rotateの最小値</param>
        /// <param name="maxRotate">Rotateの最大値</param>
        /// <param name="minZoom">Zoomの最小値</param>
        /// <param name="maxZoom">Zoomの最大値</param>
        public PTOnScreen(Size imgSize, int minPan, int maxPan, int minTilt, int maxTilt, int minRotate, int maxRotate, int minZoom, int maxZoom)
        {
            // Fractional sizes are truncated, and the centre uses integer division, so a width of
            // 641 puts the centre at 320.
            img_width = (int)imgSize.Width;
            img_height = (int)imgSize.Height;
            img_center_x = img_width / 2;
            img_center_y = img_height / 2;
            click_x = img_center_x;
            click_y = img_center_y;
            img_flip = false;

            min_cam_pan = minPan;
            max_cam_pan = maxPan;
            // Tilt limits are shifted here so they can be compared directly with cam_tilt and
            // angle_tilt.
            min_cam_tilt = minTilt + TILT_REVISION;
            max_cam_tilt = maxTilt + TILT_REVISION;
            min_cam_rotate = minRotate;
            max_cam_rotate = maxRotate;
            min_cam_zoom = minZoom;
            max_cam_zoom = maxZoom;
            // Half the widest zoom, used as the angle w in the threshold below.
            cam_wide_max = max_cam_zoom / 2;

            // The formula below is cos(w)·cos(0)·cos(w) + sin(w)·sin(0), which gives cos(w)² with
            // w = cam_wide_max.
            int c0max = this.Cos10000(this.cam_wide_max);
            int s0max = this.Sin10000(this.cam_wide_max);
            int c00 = this.Cos10000(0);
            int s00 = this.Sin10000(0);
            int ccmax = this.Cos10000(this.cam_wide_max);
            // The result is cos²(w) scaled by 10000, the same dot product as dx in
            // ConvertDegToPixels for a point w off in both pan and tilt from a camera at tilt 0;
            // with maxZoom 6000, w is 3000, the cosine is 8660 and dx_limit becomes 7499.
            this.dx_limit = (int)(((long)c0max * (long)c00 * (long)ccmax + (long)s0max * (long)s00 * TAN_VALUE_PRECISION) / TAN_VALUE_PRECISION / TAN_VALUE_PRECISION);
        }

        /// <summary>
        /// 水平方向の角度取得
        /// 水平方向が360度回転する事を考慮すると、実際の移動距離と計算される移動距離が異なる場合があるため、
        /// カメラの実際の移動距離に合わせ、カメラパンの水平角度を返します。
        /// </summary>
        /// <returns>カメラパンの水平角度</returns>
        public int GetAnglePan()
        {
            // Moves the stored pan by a full turn when the wrapped value lies nearer the other
            // limit; for example, with limits 0 and 34000, -1500 is 1500 below the minimum but
            // only 500 past the maximum once wrapped, so it becomes 34500 and is clamped to 34000,
            // while -500 stays as it is.
            int ap = angle_pan;

            if (ap < min_cam_pan)
            {
                if ((min_cam_pan - ap) > (ap + 36000 - max_cam_pan))
                {
                    ap += 36000;
                    if (ap > max_cam_pan)
                    {
                        ap = max_cam_pan;
                    }
                }
            }
            else if (ap > max_cam_pan)
            {
                if ((ap - max_cam_pan) > (min_cam_pan - (ap - 36000)))
                {
                    ap -= 36000;
                    if (ap < min_cam_pan)
                    {
                        ap = min_cam_pan;
                    }
                }
            }

            // A value outside the range that is not nearer after wrapping is returned unchanged,
            // not clamped.
            return ap;
        }

        /// <summary>
        /// 垂直方向の角度取得
        /// 垂直方向が360度回転する事を考慮すると、実際の移動距離と計算される移動距離が異なる場合があるため、
        /// カメラの実際の移動距離に合わせ、カメラパンの垂直角度を返します。
        /// </summary>
        /// <returns>カメラパンの垂直角度</returns>
        public int GetAngleTilt()
        {
            // Compares in the same space as the limits, which hold TILT_REVISION, wraps by a full
            // turn the same way as pan, and removes the offset on return.
            int at = angle_tilt;

            if (at < min_cam_tilt)
            {
                if ((min_cam_tilt - at) > (at + 36000 - max_cam_tilt))
                {
                    at += 36000;
                    if (at > max_cam_tilt)
                    {
                        at = max_cam_tilt;
                    }
                }
            }
            else if (at > max_cam_tilt)
            {
                if ((at - max_cam_tilt) > (min_cam_tilt - (at - 36000)))
                {
                    at -= 36000;
                    if (at < min_cam_tilt)
                    {
                        at = min_cam_tilt;
                    }
                }
            }

            // Callers get the tilt back in the same units they passed to the constructor and
            // SetCamParam.
            return at - TILT_REVISION;

        }

        /// <summary>
        /// カメラパラメータクラス PanTiltクラスの値をセットする
        /// </summary>
        /// <param name="pan">パンの値</param>
        /// <param name="tilt">tiltの値</param>
        /// <param name="zoom">zoomの値</param>
        /// <param name="rotate">rotateの値</param>
        /// <param name="isType">ISの値</param>
        /// <returns></returns>
        public bool SetCamParam(int pan, int tilt, int zoom, int rotate, ControlCameraParameter.ISType isType = ControlCameraParameter.ISType.NoIS)
        {
            // Out-of-range inputs are clamped to the constructor limits rather than rejected, so
            // this always returns true.
            int cp = pan;
            // The offset is added before clamping because the tilt limits are stored shifted.
            int ct = tilt + TILT_REVISION;
            int cz = zoom;
            int cr = rotate;

            if (cp < min_cam_pan)
            {
                cp = min_cam_pan;
            }
            else if (cp > max_cam_pan)
            {
                cp = max_cam_pan;
            }

            if (ct < min_cam_tilt)
            {
                ct = min_cam_tilt;
            }
            else if (ct > max_cam_tilt)
            {
                ct = max_cam_tilt;
            }

            if (cz < min_cam_zoom)
            {
                cz = min_cam_zoom;
            }
            else if (cz > max_cam_zoom)
            {
                cz = max_cam_zoom;
            }

            if (cr < min_cam_rotate)
            {
                cr = min_cam_rotate;
            }
            else if (cr > max_cam_rotate)
            {
                cr = max_cam_rotate;
            }

            cam_pan = cp;
            cam_tilt = ct;
            cam_zoom = cz;
            cam_rotate = cr;

            // Unknown IS types fall through to the default, with no magnification.
            switch (isType)
            {
                case ControlCameraParameter.ISType.OpticalIS:
                    mag = MAG_ISON1;
                    break;
                case ControlCameraParameter.ISType.ElectronicIS:
                    mag = MAG_ISON2;
                    break;
                case ControlCameraParameter.ISType.NoIS:
                default:
                    mag = 1.0;
                    break;
            }

            return true;
        }

        /// <summary>
        /// ウインドウ反転する時に
        /// </summary>
        /// <returns></returns>
        public bool SetFlip(bool flip)
        {
            // With flip on, ConvertDegToPixels negates both screen offsets, a half turn about the
            // image centre.
            img_flip = flip;
            return true;
        }

        /// <summary>
        /// マウスでクリックした地点の座標のセットと取得
        /// </summary>
        /// <param name="x">マウスのx座標</param>
        /// <param name="y">マウスのy座標</param>
        /// <returns></returns>
        public bool SetClickXY(int x, int y)
        {
            // Points off the image return false and leave the previous click in place.
            if (x < 0 || y < 0 || x >= img_width || y >= img_height)
            {
                return false;
            }
            click_x = x;
            click_y = y;
            return true;
        }

        /// <summary>
        /// 絶対角度平面上のマウスをクリックした座標に
        /// </summary>
        /// <param name="apan">パンの値</param>
        /// <param name="atilt">tiltの値</param>
        /// <param name="click_x_ptr">マウスの座標</param>
        /// <param name="click_y_ptr">マウスの座標</param>
        /// <param name="err_check"></param>
        /// <returns></returns>
        public bool ConvertDegToPixels(int apan, int atilt, ref int click_x_ptr, ref int click_y_ptr, bool err_check)
        {
            int pan_diff_cam, sin_pan_diff_cam, cos_pan_diff_cam;
            int cos_cam, sin_cam;
            int cos_angle, sin_angle;
            int tmpX, dx, dy;

            // cam_tilt includes TILT_REVISION, so atilt must be given in the same shifted space,
            // as the search in ConvertPixelsToDeg does.
            cos_cam = this.Cos10000(cam_tilt);
            sin_cam = this.Sin10000(cam_tilt);
            // The C# remainder keeps the dividend's sign, so -100 stays -100; sine and cosine
            // accept either sign.
            pan_diff_cam = ((apan - cam_pan) % 36000);
            sin_pan_diff_cam = this.Sin10000(pan_diff_cam);
            cos_pan_diff_cam = this.Cos10000(pan_diff_cam);
            cos_angle = this.Cos10000(atilt);
            sin_angle = this.Sin10000(atilt);
            // dx is the dot product of the unit vectors toward the point and along the camera
            // axis, scaled by 10000, i.e. the cosine of the angle between them; a point on the
            // axis gives about 10000.
            dx = (int)(((long)cos_angle * (long)cos_cam * (long)cos_pan_diff_cam + (long)sin_angle * (long)sin_cam * TAN_VALUE_PRECISION) / TAN_VALUE_PRECISION / TAN_VALUE_PRECISION);

            // With err_check on, points too far from the axis (dot product at or below cos²(w))
            // are refused so the search ignores them.
            if (err_check == true) {
                if (dx <= dx_limit)
                {
                    return false;
                }
            }

            // tmpX is the sideways component and dy the upward component of the point's direction,
            // in the camera's frame, both scaled by 10000.
            tmpX = (int)((long)sin_pan_diff_cam * (long)cos_angle / TAN_VALUE_PRECISION);
            dy = (int)(((long)sin_angle * (long)cos_cam * TAN_VALUE_PRECISION - (long)cos_angle * (long)sin_cam * (long)cos_pan_diff_cam) / TAN_VALUE_PRECISION / TAN_VALUE_PRECISION);


            // A point behind the camera is mirrored to the front, and dx of zero fails because it
            // is the divisor below.
            if (dx < 0)
            {
                dx = -dx;
            }
            else if (dx == 0)
            {
                return false;
            }

            int angle_x, angle_y;
            double click_x_pos, click_y_pos;
            double degCam, rot_x, rot_y;

            // Each component over dx is the tangent of the angle off the axis; for a camera at pan
            // 0 and stored tilt 0, a point at pan 1000 gives tmpX 1736 and dx 9848, so the ratio
            // is 1762 and angle_x is about 9992.
            angle_y = this.ATan100000(dy * TAN_VALUE_PRECISION / dx);
            angle_x = this.ATan100000(tmpX * TAN_VALUE_PRECISION / dx);

            // Angle over field of view times width gives pixels; with width 1920, zoom 6000 and
            // mag 1.0, 9992 becomes 319. Both axes use img_width, so a degree spans the same
            // number of pixels vertically as horizontally.
            click_x_pos = (int)((double)angle_x * (double)img_width * mag / (cam_zoom * 10));
            click_y_pos = (int)((double)angle_y * (double)img_width * mag / (cam_zoom * 10));

            // Turns the offset by -cam_rotate (hundredths of a degree converted to radians) around
            // the image centre.
            degCam = Math.Atan2(click_y_pos, click_x_pos) - (cam_rotate * Math.PI / 18000.0);
            // rot_x is r·|cos(degCam)| and rot_y is r·|sin(degCam)|, where r is the offset length;
            // the sign checks below restore the quadrant.
            rot_x = Math.Sqrt((Math.Pow(Math.Abs(click_x_pos), 2) + Math.Pow(Math.Abs(click_y_pos), 2)) / (1 + Math.Pow(Math.Tan(degCam), 2)));
            rot_y = Math.Sqrt(Math.Pow(Math.Abs(click_x_pos), 2) + Math.Pow(Math.Abs(click_y_pos), 2) - Math.Pow(Math.Abs(rot_x), 2));
            if (Math.Cos(degCam) < 0)
            {
                rot_x = -rot_x;
            }
            if (Math.Sin(degCam) < 0)
            {
                rot_y = -rot_y;
            }
            if (img_flip == true)
            {
                rot_x = -rot_x;
                rot_y = -rot_y;
            }

            // Screen y grows downward, so an upward offset is subtracted from the centre row.
            click_x_ptr = (int)(img_center_x + rot_x);
            click_y_ptr = (int)(img_center_y - rot_y);
            
            return true;
        }

        /// <summary>
        /// 絶対角度平面上のPan-tiltの座標の作成
        /// </summary>
        /// <returns></returns>
        public bool ConvertPixelsToDeg()
        {
            int click_x_ptr = 0, click_y_ptr = 0;

            int dmax;
            int total_diff_min, click_ptr_diff, pan_diff_min;
            int angle_x = 0, angle_y = 0;
            int angle_x_min = 0, angle_y_min = 0;
            int err_check;
            int pan, tilt;
            int step;

            // The initial best distance is the squared image diagonal, so only candidates landing
            // closer than that to the click are accepted.
            dmax = img_width * img_width + img_height * img_height;
            pan_diff_min = 36000;

            int di, dj;
            int search_start_pan, search_start_tilt;
            int search_end_pan, search_end_tilt;
            int search_interval_pan, search_interval_tilt;
            int pan_wide_max = 0, tilt_wide_max = 0;

            // The grid spans ±zoom/2 around the camera axis in steps of zoom/4, a 5 by 5 grid;
            // with cam_zoom 4000 this is -2000 to 2000 in steps of 1000.
            search_interval_pan = (int)((double)cam_zoom / 4.0);
            search_interval_tilt = (int)((double)cam_zoom / 4.0);
            search_start_pan = (int)((double)-cam_zoom / 2.0);
            search_end_pan = (int)((double)cam_zoom / 2.0);
            search_start_tilt = (int)((double)-cam_zoom / 2.0);
            search_end_tilt = (int)((double)cam_zoom / 2.0);

            err_check = 1;

            // log2(36000) is about 15.1, so the search runs 16 refinement steps.
            for (step = 0; step < ((int)((Math.Log(36000) / Math.Log(2.0)) + 1.0)); step++)
            {
                // Intervals that were halved to zero are raised back to 1 so the loops still
                // advance.
                if (search_interval_pan < 1)
                {
                    search_interval_pan = 1;
                }
                if (search_interval_tilt < 1)
                {
                    search_interval_tilt = 1;
                }

                for (di = search_start_pan; di <= search_end_pan; di = di + search_interval_pan)
                {
                    for (dj = search_start_tilt; dj <= search_end_tilt; dj = dj + search_interval_tilt)
                    {
                        double d_angle_x = 0;
                        double d_angle_y = 0;

                        // di and dj are offsets from the camera axis, converted to degrees; the
                        // helper turns the axis by them and returns the absolute direction.
                        RotateHorizonAngleVerticalAngle(cam_pan / (double)RESOLUTION_PER_DEGREE, cam_tilt / (double)RESOLUTION_PER_DEGREE, out d_angle_x, out d_angle_y, di / (double)RESOLUTION_PER_DEGREE, dj / (double)RESOLUTION_PER_DEGREE);

                        angle_x = (int)(d_angle_x * RESOLUTION_PER_DEGREE);
                        angle_y = (int)(d_angle_y * RESOLUTION_PER_DEGREE);

                        pan = angle_x;
                        tilt = angle_y;

                        // Candidates that fail the projection, or lie outside the dx_limit cone,
                        // are skipped entirely.
                        if (ConvertDegToPixels(pan, tilt, ref click_x_ptr, ref click_y_ptr, true))
                        {
                            click_ptr_diff = (((click_x_ptr - click_x) * (click_x_ptr - click_x)) + ((click_y_ptr - click_y) * (click_y_ptr - click_y)));

                            // Among equal pixel distances, the candidate whose pan is closer to
                            // the camera pan wins.
                            total_diff_min = Math.Abs(pan - cam_pan);

                            if ((( (click_ptr_diff < dmax) || ((click_ptr_diff == dmax) && (pan_diff_min > total_diff_min)))))
                            {
                                dmax = click_ptr_diff;
                                pan_diff_min = total_diff_min;
                                angle_x_min = angle_x;
                                angle_y_min = angle_y;
                                pan_wide_max = di;
                                tilt_wide_max = dj;
                                err_check = 0;
                            }

                            // An exact pixel hit with no pan change cannot be improved, so the
                            // search stops early.
                            if ((click_ptr_diff == 0) && (pan_diff_min == 0))
                            {
                                angle_pan = angle_x_min;
                                angle_tilt = angle_y_min;
                                return true;
                            }
                        }
                    }
                }

                // Without any hit yet, the grid keeps its window and only gets finer; after a hit,
                // the window is re-centred on the best offset at ±the current interval, then the
                // interval is halved.
                if (err_check == 1)
                {
                    search_interval_pan = ((int)((double)search_interval_pan / 2.0));
                    search_interval_tilt = ((int)((double)search_interval_tilt / 2.0));
                }
                else
                {
                    search_start_pan = (pan_wide_max - search_interval_pan);
                    search_end_pan = (pan_wide_max + search_interval_pan);
                    search_start_tilt = (tilt_wide_max - search_interval_tilt);
                    search_end_tilt = (tilt_wide_max + search_interval_tilt);

                    search_interval_pan = ((int)((double)search_interval_pan / 2.0));
                    search_interval_tilt = ((int)((double)search_interval_tilt / 2.0));
                }

                // Once both intervals reach zero without an exact hit, the next step scans ±10
                // around the best offset at interval 1, a 21 by 21 grid.
                if (((search_interval_pan == 0) && (search_interval_tilt == 0)) && (dmax > 0))
                {
                    search_start_pan = (pan_wide_max - 10);
                    search_end_pan = (pan_wide_max + 10);
                    search_start_tilt = (tilt_wide_max - 10);
                    search_end_tilt = (tilt_wide_max + 10);
                }
            }

            // If no candidate ever passed, these are still 0 and 0 when the adjustments below run,
            // and the method still returns true.
            angle_x = angle_x_min;
            angle_y = angle_y_min;

            // Brings pan into -18000..18000, one representation for the comparison below.
            if (angle_x > 18000)
            {
                angle_x = (angle_x - 36000);
            }
            else
            {
                if ((angle_x < -(18000)))
                {
                    angle_x = (angle_x + 36000);
                }
            }

            // When the stored tilt limits go past ±10000, a tilt beyond straight up may be
            // reachable, so the other representation of the same direction is also weighed.
            if ((((max_cam_tilt > 10000) || (min_cam_tilt < -(10000)))))
            {
                int angle_x2, angle_y2;
                angle_x2 = 0;
                // (pan ± 18000, ±18000 - tilt) maps to the same point on the sphere as (pan, tilt)
                // under PanTiltToXYZ.
                if ((angle_x >= 0))
                {
                    angle_x2 = (angle_x - 18000);
                }
                else
                {
                    angle_x2 = (angle_x + 18000);
                }
                angle_y2 = 0;
                if ((angle_y >= 0))
                {
                    angle_y2 = (18000 - angle_y);
                }
                else
                {
                    angle_y2 = (-18000 - angle_y);
                }
                int c1c00, s1c00, c1cam, s1cam, c2c00, s2c00, c2cam, s2cam;
                int diff_pp1, diff_pp2;
                c1c00 = this.Cos10000(angle_x);
                s1c00 = this.Sin10000(angle_x);
                c1cam = this.Cos10000(cam_pan);
                s1cam = this.Sin10000(cam_pan);
                c2c00 = this.Cos10000(angle_x2);
                s2c00 = this.Sin10000(angle_x2);
                c2cam = this.Cos10000(cam_pan);
                s2cam = this.Sin10000(cam_pan);


                // Squared chord between the two pans on a circle of radius 10000; at most 4·10^8,
                // so it fits in an int.
                diff_pp1 = Math.Abs(c1c00 - c1cam) * Math.Abs(c1c00 - c1cam) + Math.Abs(s1c00 - s1cam) * Math.Abs(s1c00 - s1cam);
                diff_pp2 = Math.Abs(c2c00 - c2cam) * Math.Abs(c2c00 - c2cam) + Math.Abs(s2c00 - s2cam) * Math.Abs(s2c00 - s2cam);

                // The representation whose pan lies nearer the camera's current pan is kept.
                if (diff_pp2 < diff_pp1)
                {
                    angle_x = angle_x2;
                    angle_y = angle_y2;
                }
                else if ((diff_pp2 == diff_pp1))
                {
                    // On a tie, the one whose tilt is nearer the camera tilt is kept.
                    if ((Math.Abs(angle_y2 - cam_tilt) < Math.Abs(angle_y - cam_tilt)))
                    {
                        angle_x = angle_x2;
                        angle_y = angle_y2;
                    }
                }
            }

            this.angle_pan = angle_x;
            this.angle_tilt = angle_y;
            return true;
        }

        /// <summary>
        /// 水平方向と垂直方向移動後のカメラの角度取得関数
        /// </summary>
        /// <param name="cam_pan">水平方向カメラ角</param>
        /// <param name="cam_tilt">垂直方向カメラ角</param>
        /// <param name="sample_pan_ptr">水平方向移動後のカメラ角</param>
        /// <param name="sample_tilt_ptr">垂直方向移動後のカメラ角</param>
        /// <param name="h_angle">水平方向移動角</param>
        /// <param name="v_angle">垂直方向移動角</param>
        /// <returns></returns>
        private bool RotateHorizonAngleVerticalAngle(double cam_pan, double cam_tilt, out double sample_pan_ptr, out double sample_tilt_ptr, double h_angle, double v_angle)
        {
            // Builds the camera direction as a unit vector, tilts it by v_angle about a horizontal
            // axis, then turns it by h_angle about an axis perpendicular to both, and converts the
            // result back to pan and tilt in degrees.
            double sample_pan, sample_tilt;

            XYZData camCoordinate, refCoordinate, rotatedCoordinate, rotationAxisCoordinate;
            PanTiltData panTiltSample;

            camCoordinate = PanTiltToXYZ(cam_pan, cam_tilt);
            // A point 90 degrees higher at the same pan is perpendicular to the camera vector, so
            // their cross product is a unit axis, as QuaternionRotation needs.
            refCoordinate = PanTiltToXYZ(cam_pan, cam_tilt + 90d);
            rotatedCoordinate = new XYZData { X = camCoordinate.X, Y = camCoordinate.Y, Z = camCoordinate.Z };
            rotationAxisCoordinate = CrossProduct(camCoordinate, refCoordinate);

            rotatedCoordinate = this.QuaternionRotation(rotatedCoordinate, rotationAxisCoordinate, v_angle);
            // The camera vector and the first axis are perpendicular unit vectors, so this second
            // axis is also unit length and perpendicular to both.
            rotationAxisCoordinate = CrossProduct(camCoordinate, rotationAxisCoordinate);
            rotatedCoordinate = this.QuaternionRotation(rotatedCoordinate, rotationAxisCoordinate, h_angle);
            panTiltSample = XYZToPanTilt(rotatedCoordinate.X, rotatedCoordinate.Y, rotatedCoordinate.Z);

            sample_pan = panTiltSample.Pan;
            sample_tilt = panTiltSample.Tilt;

            sample_pan_ptr = sample_pan;
            sample_tilt_ptr = sample_tilt;

            return true;
        }

        /// <summary>
        /// Standard right-handed cross product; its length is 1 only when both inputs are
        /// perpendicular unit vectors.
        /// </summary>
        private XYZData CrossProduct(XYZData vector1, XYZData vector2)
        {
            XYZData crossProductVector = new XYZData();

            crossProductVector.X = vector1.Y * vector2.Z - vector1.Z * vector2.Y;
            crossProductVector.Y = vector1.Z * vector2.X - vector1.X * vector2.Z;
            crossProductVector.Z = vector1.X * vector2.Y - vector1.Y * vector2.X;

            return crossProductVector;
        }

        /// <summary>
        /// Rotates xyz by THETA degrees about pole, which must be a unit vector, using q = (cos
        /// θ/2, pole·sin θ/2) and its conjugate.
        /// </summary>
        private XYZData QuaternionRotation(XYZData xyz, XYZData pole, double THETA)
        {
            QuaternionData plusPole, minusPole, vectorForm, rotationMatrix, rotateMatrix;
            XYZData rotationVector = new XYZData();

            THETA = THETA * Math.PI / 180;

            plusPole = new QuaternionData
            {
                Scalar = Math.Cos(THETA / 2),
                Vector1 = pole.X * Math.Sin(THETA / 2),
                Vector2 = pole.Y * Math.Sin(THETA / 2),
                Vector3 = pole.Z * Math.Sin(THETA / 2),
            };
            minusPole = new QuaternionData
            {
                Scalar = Math.Cos(THETA / 2),
                Vector1 = -pole.X * Math.Sin(THETA / 2),
                Vector2 = -pole.Y * Math.Sin(THETA / 2),
                Vector3 = -pole.Z * Math.Sin(THETA / 2),
            };
            vectorForm = new QuaternionData()
            {
                Scalar = 0,
                Vector1 = xyz.X,
                Vector2 = xyz.Y,
                Vector3 = xyz.Z,
            };

            // Computes conj(q)·v·q, which turns v in the opposite sense to q·v·conj(q); the scalar
            // part of the result is dropped.
            rotateMatrix = QuaternionCross(minusPole, vectorForm);
            rotationMatrix = QuaternionCross(rotateMatrix, plusPole);

            rotationVector = new XYZData
            {
                X = rotationMatrix.Vector1,
                Y = rotationMatrix.Vector2,
                Z = rotationMatrix.Vector3,
            };

            return rotationVector;
        }

        /// <summary>
        /// Hamilton product R·P: scalar rs·ps − r·p, vector rs·p + ps·r + r×p; the order of the
        /// operands matters.
        /// </summary>
        private QuaternionData QuaternionCross(QuaternionData R, QuaternionData P)
        {
            var Q = new QuaternionData
            {
                Scalar = R.Scalar * P.Scalar - (R.Vector1 * P.Vector1 + R.Vector2 * P.Vector2 + R.Vector3 * P.Vector3),
                Vector1 = R.Scalar * P.Vector1 + P.Scalar * R.Vector1 + (R.Vector2 * P.Vector3 - R.Vector3 * P.Vector2),
                Vector2 = R.Scalar * P.Vector2 + P.Scalar * R.Vector2 + (R.Vector3 * P.Vector1 - R.Vector1 * P.Vector3),
                Vector3 = R.Scalar * P.Vector3 + P.Scalar * R.Vector3 + (R.Vector1 * P.Vector2 - R.Vector2 * P.Vector1)
            };

            return Q;
        }

        /// <summary>
        /// XYZ座標に変換する関数
        /// </summary>
        private XYZData PanTiltToXYZ(double pan, double tilt)
        {
            // Pan is the azimuth from +X toward +Y and tilt is elevation, so phi is the polar
            // angle from +Z; the result is a unit vector.
            const double PI = Math.PI;
            double theta = pan / 180 * PI;
            double phi = PI / 2 - tilt / 180 * PI;

            //single球上におけるそれぞれの座標計算
            var xyz = new XYZData
            {
                X = Math.Sin(phi) * Math.Cos(theta),
                Y = Math.Sin(phi) * Math.Sin(theta),
                Z = Math.Cos(phi)
            };

            return xyz;
        }

        /// <summary>
        /// PanTilt座標に変換する関数
        /// </summary>
        private PanTiltData XYZToPanTilt(double x, double y, double z)
        {
            const double PI = Math.PI;

            double theta;
            double phi;
            double pan;
            double tilt;
            // atan2 keeps the quadrant, and the length division lets a vector that is not unit
            // length still give a valid phi.
            theta = Math.Atan2(y, x); //ラジアン値(-π～π)
            phi = Math.Acos(z / Math.Sqrt(x * x + y * y + z * z)); //ラジアン値(0～π)
            pan = 0;
            tilt = 0;

            //pan,tiltの値を計算
            if (Math.Abs(z) < 0.9999999)
            {
                pan = theta / PI * 180; // ラジアン値->Degへ変換
                tilt = (PI / 2 - phi) / PI * 180; // ラジアン値->Degへ変換
            }
            else
            {
                // Near a pole the azimuth is undefined, so pan is set to 0 and only the tilt
                // carries information.
                pan = 0;
                tilt = (PI / 2 - phi) / PI * 180; // ラジアン値->Degへ変換
            }

            if (pan > 180)
            {
                pan = 360 - pan;
            }

            var panTiltData = new PanTiltData
            {
                Pan = pan,
                Tilt = tilt
            };

            return panTiltData;
        }

        /// <summary>
        /// Holds degrees, not hundredths.
        /// </summary>
        private class PanTiltData
        {
            public double Pan { get; set; }
            public double Tilt { get; set; }
        }

        private class XYZData
        {
            public double X { get; set; }
            public double Y { get; set; }
            public double Z { get; set; }
        }

        /// <summary>
        /// One scalar part and three vector parts, combined by QuaternionCross.
        /// </summary>
        private class QuaternionData
        {
            public double Scalar { get; set; }
            public double Vector1 { get; set; }
            public double Vector2 { get; set; }
            public double Vector3 { get; set; }
        }
    }
}

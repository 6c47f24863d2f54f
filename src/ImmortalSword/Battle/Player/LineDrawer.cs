/*
 * Draws a bouncing aim guide. Each frame UpdateAiming turns the drag angle into a clamped aim
 * angle, then circle casts from the emit point against the reflect layer and draws one pooled
 * LineRenderer per bounce, plus a last segment capped at a maximum length. Init must run first to
 * build the pool, and SetReflectTimes must stay below the pool size because _reflectTimes + 1
 * lines are used. StartAiming seeds the drag angle so later input is applied as deltas. Aim angles
 * are queued with timestamps so that, on release, ApplyBestDirection can take an angle from about
 * 0.2 seconds back and compute the first hit point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ImmortalSword.Battle.Player
{
   public class LineDrawer
    {
        /// <summary>
        /// 瞄准记录
        /// </summary>
        struct AimRecord
        {
            /// <summary>
            /// Taken from Time.unscaledTime, so a changed time scale does not shift the 0.2 second
            /// look-back in ApplyBestDirection.
            /// </summary>
            public readonly float Time;
            public readonly float Angle;

            public AimRecord(float time, float angle)
            {
                Time = time;
                Angle = angle;
            }
        }

        /// <summary>
        /// _matList holds each renderer's own material at the same index as _lineList, so every
        /// segment can get its own texture scale.
        /// </summary>
        private List<LineRenderer> _lineList;
        private List<Material> _matList;

        /// <summary>
        /// Limits in degrees that UpdateAimDirection clamps _aimAngle to.
        /// </summary>
        private float _minEmitAngle;
        private float _maxEmitAngle;

        private float _maxReflectLength;
        private float _lineTile;
        /// <summary>
        /// Multiplier on each drag delta; Init sets it to 1, so the aim turns exactly as far as the
        /// drag angle does.
        /// </summary>
        private float _aimScale;

        private Vector2 _center;
        private Vector2 _direction;
        private Vector2 _displayDirection;
        private Vector2 _hitPoint;
        /// <summary>
        /// Radius of the circle cast, so the guide shows where a body of this size would travel,
        /// not a thin ray.
        /// </summary>
        private float _radius;

        /// <summary>
        /// _aimAngle is the clamped aim; _dragAngle is the last raw input angle, kept only to work
        /// out the next delta.
        /// </summary>
        private float _aimAngle;
        private float _dragAngle;

        /// <summary>
        /// Holds at most 64 records; RecordAim drops the oldest when it is full.
        /// </summary>
        private Queue<AimRecord> _aimQueue;

        /// <summary>
        /// Number of bounces drawn; line indices 0 to _reflectTimes are used, so the pool needs at
        /// least _reflectTimes + 1 lines.
        /// </summary>
        private int _reflectTimes;
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");


        /// <summary>
        /// Clones the template line maxLines times under root, each disabled until SetLinesVisible
        /// turns it on.
        /// </summary>
        public void Init(Transform root, LineRenderer line,
                         int maxLines,
                         float maxReflectLength, float lineTile)
        {
            _aimScale = 1; // 瞄准缩放比例
            _maxReflectLength = maxReflectLength;
            _lineTile = lineTile;
            _aimQueue = new Queue<AimRecord>(64);
            _lineList = new List<LineRenderer>(maxLines);
            _matList = new List<Material>(maxLines);

            for(int i = 0; i < maxLines; i++) {
                var lr = Object.Instantiate(line, root);
                lr.enabled = false;
                _lineList.Add(lr);
                _matList.Add(lr.material);
            }
        }

        /// <summary>
        /// Only meaningful after ApplyBestDirection or ApplyLastDirection has run.
        /// </summary>
        public Vector2 HitPoint => _hitPoint;
        public Vector3 Direction => _direction;

        public void SetLimitAngle(float minEmitAngle, float maxEmitAngle)
        {
            _minEmitAngle = minEmitAngle;
            _maxEmitAngle = maxEmitAngle;
        }

        public void SetReflectTimes(int times)
        {
            _reflectTimes = times;
        }

        public void SetRadius(float radius)
        {
            this._radius = radius;
        }

        public void SetEmitPoint(Vector3 point)
        {
            _center = point;
        }

        /// <summary>
        /// 开始瞄准(Button_Down), 必须调用, 否则本次瞄准不起作用
        /// </summary>
        public void StartAiming(Vector3 dir, float angle)
        {
            // Setting _dragAngle to the input angle makes the first delta in UpdateAimDirection
            // zero, so aiming starts at this angle (clamped) rather than jumping.
            _direction = dir;
            _dragAngle = angle;
            _aimAngle = angle;
            UpdateAiming(dir, angle);
        }

        /// <summary>
        /// 更新瞄准(Button_Drag), 预期每帧调用
        /// </summary>
        public void UpdateAiming(Vector3 dir, float angle)
        {
            // This value is overwritten in UpdateAimDirection, which rebuilds _direction from the
            // clamped angle.
            _direction = dir;
            UpdateAimDirection(angle);
            DrawReflectLines();
        }

        /// <summary>
        /// 更新反射线
        /// </summary>
        private void DrawReflectLines()
        {
            // 来源
            var source = _center;
            // Each loop pass draws a segment ending at the wall, then starts the next one at that
            // hit point along the reflected direction.
            var rawDir = _direction;
            // 反射点
            Vector2 hit, reflect;

            // 反射线
            for(var i = 0; i < _reflectTimes; i++) {
                Reflect(source, rawDir, out hit, out reflect);
                // 更新反射线
                DrawLine(source, hit, i);
                source = hit;
                rawDir = reflect;
            }

            // 最后一条反射线, 最多画出最大反射长度, 且只检查这条反射线的墙壁碰撞
            Reflect(source, rawDir, out hit, out reflect);
            // Caps the last segment, e.g. with a limit of 5 and a wall 8 units away, hit becomes
            // source + rawDir * 5; rawDir has unit length on every path.
            if((hit - source).magnitude > _maxReflectLength)
                hit = source + rawDir* _maxReflectLength;
            // 更新最后一条反射线
            DrawLine(source, hit, _reflectTimes);
        }

        private void DrawLine(Vector2 start, Vector2 end, int index)
        {
            var lr = _lineList[index];
            var mat = _matList[index];
            lr.SetPosition(0, start);
            lr.SetPosition(1, end);
            // Texture repeats scale with length, e.g. length 4 with _lineTile 0.5 gives an x scale
            // of 2, so the pattern keeps the same density on short and long segments.
            var length = (start - end).magnitude;
            mat.SetTextureScale(MainTexId, new Vector2(length * _lineTile, 1));
        }

        /// <summary>
        /// 计算出光线撞击的位置, 并计算反射方向
        /// </summary>
        private void Reflect(Vector2 point, Vector2 dir, out Vector2 hit, out Vector2 reflect)
        {
            // Casts up to 100 units; moving the contact point out by radius along the normal gives
            // the circle's centre at the moment of contact.
            var hitinfo = Physics2D.CircleCast(point, _radius, dir, 100, CustomLayer.ReflectMask);
            // 圆和墙之间的碰撞点是 normal * radius
            hit = hitinfo.point + hitinfo.normal*_radius;
            // Normalized so the capped last segment in DrawReflectLines measures its length in
            // world units.
            reflect = Vector2.Reflect(dir, hitinfo.normal).normalized;
        }

        public void SetLinesVisible(bool visible, bool reset = false)
        {
            // Uses <= so the capped last segment at index _reflectTimes is included.
            for(var i = 0; i <= _reflectTimes; ++i)
            {
               SetLineVisible(_lineList[i], visible, reset);
            }
        }

        private void SetLineVisible(LineRenderer lr, bool visible, bool reset)
        {
            lr.enabled = visible; 
            // With reset, both ends collapse onto the emit point so a re-enabled line does not
            // show old geometry.
            if(!reset)
                return;
            lr.SetPosition(0, _center);
            lr.SetPosition(1, _center);
        }

        private void UpdateAimDirection(float angle)
        {
            // Wraps the delta into -180..180, e.g. input going from 170 to -170 gives -340,
            // corrected to +20, so crossing the seam does not spin the aim.
            var dAngle = angle - _dragAngle;
            _dragAngle = angle;
            if(dAngle > 180)
                dAngle -= 360;
            else if(dAngle < -180)
                dAngle += 360;

            // Clamped after adding, so dragging past a limit holds the aim there until the drag
            // turns back.
            _aimAngle = Mathf.Clamp(_aimAngle + dAngle * _aimScale,
                                    _minEmitAngle, _maxEmitAngle); 
            RecordAim();       
            // Rotates up about Z: 0 degrees points up and 90 gives (-1, 0).
            _direction = Quaternion.Euler(0, 0, _aimAngle) * Vector3.up;
        }

        /// <summary>
        /// 记录瞄准信息, 当松开按钮时, 提取效果最佳的数据
        /// </summary>
        private void RecordAim()
        {
            if(_aimQueue.Count == 64)
                _aimQueue.Dequeue();
            _aimQueue.Enqueue(new AimRecord(Time.unscaledTime ,_aimAngle));
        }

        /// <summary>
        /// 清理瞄准记录
        /// </summary>
        public void CleanRecord()
        {
            _aimQueue.Clear();
        }

        /// <summary>
        /// 放下按钮时触发
        /// </summary>
        public void ApplyBestDirection()
        {
            // 取 0.2 秒前的瞄准记录
            var deprecateTime = Time.unscaledTime - 0.2f;
            // Discards records older than 0.2 seconds and uses the first newer one, e.g. at time
            // 1.4 with records at 1.0, 1.1, 1.25 and 1.3 it uses 1.25; if none is newer,
            // _direction stays as the current aim.
            while(_aimQueue.Count > 0) {
                var info = _aimQueue.Dequeue();
                if(info.Time > deprecateTime) {
                    _direction = Quaternion.Euler(0, 0, info.Angle) * Vector2.up;
                    break;
                }
            }

            // Casts along the chosen direction to set the hit point returned by HitPoint.
            var hitinfo = Physics2D.CircleCast(_center, _radius, _direction, 100, CustomLayer.ReflectMask);
            // 圆和墙之间的碰撞点是 normal * radius
            _hitPoint = hitinfo.point + hitinfo.normal*_radius;
        }

        /// <summary>
        /// Like ApplyBestDirection but keeps the current aim, with no look-back through the
        /// records.
        /// </summary>
        public void ApplyLastDirection()
        {
            var hitinfo = Physics2D.CircleCast(_center, _radius, _direction, 100, CustomLayer.ReflectMask);
            // 圆和墙之间的碰撞点是 normal * radius
            _hitPoint = hitinfo.point + hitinfo.normal*_radius;
        }

        /// <summary>
        /// Returns the unnormalized vector from the emit point to the touch point.
        /// </summary>
        public Vector2 GetDirection(Vector2 touchPoint)
        {
            return touchPoint - _center;
        }
    }
}

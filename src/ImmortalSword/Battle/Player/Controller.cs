using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FairyGUI;

using ImmortalSword.Battle.Config;

namespace ImmortalSword.Battle.Player
{
  // 玩家控制器
  public class Controller : MonoBehaviour
  {
    // 最大尝试查找长度
    private const int MaxAimRecords = 64;

    // 射线查找距离
    private const float RaycastDistance = 100f;
    private const float FineAimScale = 0.5f;

    // 引导线材质主纹理
    private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

    // 【引导线组件】
    [SerializeField] private LineRenderer line;

    // 【最大反射线】
    [SerializeField] private int maxLines;

    // 【初始反射线数量】
    [SerializeField] private int initReflectTimes;

    [SerializeField] private float lineTile;

    [SerializeField] private float maxReflectLength;

    // 【最大发射角度】
    [SerializeField] private float maxEmitAngle;

    [SerializeField] private float fineAimAngle;

    // 注册的引导线组件列表
    private List<LineRenderer> _lineList;

    // 注册的引导线组件材质列表
    private List<Material> _matList;

    // 【瞄准队列】
    private Queue<AimRecord> _aimQueue;

    // 主摄像机
    private Camera _camera;

    // 仙剑实体
    private Immortal _immortal;

    // 仙剑配置对象
    private SwordConfig _swordConfig;

    // 【中心点】
    private Vector2 _center;

    // 【瞄准方向】
    private Vector2 _direction;

    // 【渲染方向】
    private Vector2 _displayDirection;

    // 【发射点】
    private Vector2 _hitPoint;

    // 反射线次数
    private int _reflectTimes;

    private float _aimScale;

    // 当前状态
    private State _state;

    // [技能] 正在点选中
    private bool _touching;

    // [技能] last touch position while selecting
    private Vector2 _touchPosition;

    // 【瞄准角度】
    private float _aimAngle;

    // 点击向量角度
    private float _dragAngle;

    private float _retraceAngle;

    private float _dragDirection;

    private bool _fineAiming;

    private float _fineAnchor;

    private float _fineCounter;

    // 【技能触发选择有效单位】
    public event Action<Collider2D> OnSelectUnit;

    // 反射线次数
    public int ReflectTimes => _reflectTimes;

    private void Awake()
    {
      InitLines();
      _aimScale = 1;
      _state = State.Disable;
    }

    // 初始渲染对象
    private void InitLines()
    {
      var tran = transform;
      _lineList = new List<LineRenderer>(maxLines);
      _matList = new List<Material>(maxLines);
      _aimQueue = new Queue<AimRecord>(MaxAimRecords);

      line.enabled = false;
      _lineList.Add(line);
      _matList.Add(line.material);

      for (int i = 1; i < maxLines; i++)
      {
        var inst = Instantiate(line, tran);
        inst.enabled = false;
        _lineList.Add(inst);
        _matList.Add(inst.material);
      }

      SetReflectTimes(initReflectTimes);
    }

    private void Start()
    {
      _camera = Camera.main;
      _immortal = BattleSystem.Immortal;
      _swordConfig = BattleSystem.Args.sword;
    }

    public bool Active
    {
      get { return gameObject.activeSelf; }
      set
      {
        gameObject.SetActive(value);
      }
    }

    // 获取点击坐标
    private Vector2 GetTouchPoint()
    {
      Vector3 pos = Vector3.zero;
#if UNITY_EDITOR || UNITY_STANDALONE_WIN
      pos = Input.mousePosition;
#else
      pos = Input.GetTouch(0).position;
#endif
      var ray = _camera.ScreenPointToRay(pos);
      if (!Physics.Raycast(ray, out var hit, RaycastDistance, CustomLayer.TouchMask))
      {
        return Vector2.zero;
      }

      return hit.point;
    }

    private Vector2 GetTouchDirection()
    {
      return GetTouchPoint() - _center;
    }

    private void UpdateFineAimRange(float deltaAngle)
    {
      if (_dragDirection * deltaAngle < 0)
      {
        if (Mathf.Abs(_retraceAngle - _aimAngle) < fineAimAngle)
        {
          _fineCounter++;
          if (_fineCounter >= 2)
          {
            _fineAnchor = (_retraceAngle + _aimAngle) * 0.5f;
            _fineAiming = true;
          }
        }
        else
        {
          _fineCounter = 0;
        }

        _retraceAngle = _aimAngle;
      }

      if (_fineAiming)
      {
        if (Mathf.Abs(_aimAngle - _fineAnchor) > fineAimAngle)
        {
          _fineAiming = false;
        }
      }

      if (deltaAngle < 0)
      {
        _dragDirection = -1;
      }
      else if (deltaAngle > 0)
      {
        _dragDirection = 1;
      }
    }

    private static float GetDragAngle(Vector2 dir)
    {
      float angle = Mathf.Acos(Vector2.Dot(Vector2.up, dir.normalized)) * Mathf.Rad2Deg;
      return dir.x > 0 ? -angle : angle;
    }

    // 更新瞄准方向
    private void UpdateAimDirection()
    {
      Vector2 dragDir = GetTouchDirection();
      float dragAngle = GetDragAngle(dragDir);
      if (Mathf.Abs(dragAngle) > 150 && dragDir.magnitude > 2)
      {
        CancelAim();
      }

      float deltaAngle = dragAngle - _dragAngle;
      _dragAngle = dragAngle;

      // 一般的处理
      if (deltaAngle > 180)
      {
        deltaAngle -= 360;
      }
      else if (deltaAngle < -180)
      {
        deltaAngle += 360;
      }

      // Dragging back and forth within the fine range turns the aim at a finer scale.
      UpdateFineAimRange(deltaAngle);
      _aimScale = _fineAiming ? FineAimScale : 1;
      _aimAngle = Mathf.Clamp(_aimAngle + deltaAngle * _aimScale, -maxEmitAngle, maxEmitAngle);
      RecordAim();
      _direction = Quaternion.Euler(0, 0, _aimAngle) * Vector2.up;
    }

    public void Disable()
    {
      _state = State.Disable;
    }

    public void ReadyAim()
    {
      _center = _immortal.EmitPoint;
      _state = State.ReadyAim;
    }

    public void ReadySelect()
    {
      _state = State.SelectUnit;
    }

    public void SetReflectTimes(int times)
    {
      _reflectTimes = Math.Min(times, maxLines - 1);
    }

    private void SetLineVisible(LineRenderer lr, bool visible, bool reset)
    {
      lr.enabled = visible;
      if (reset)
      {
        lr.SetPosition(0, _center);
        lr.SetPosition(1, _center);
      }
    }

    private void SetLinesVisible(bool visible, bool reset = false)
    {
      for (int i = 0; i <= _reflectTimes; i++)
      {
        SetLineVisible(_lineList[i], visible, reset);
      }
    }

    // 开始瞄准
    private void StartAim(Vector2 dir, float angle)
    {
      SetLinesVisible(true, true);

      _direction = dir;
      _aimAngle = angle;
      _dragAngle = angle;
      _retraceAngle = angle;
      _dragDirection = 0;
      _fineCounter = 0;
      _fineAiming = false;
      _immortal.StartAim();
      _state = State.Aiming;
    }

    private void RecordAim()
    {
      if (_aimQueue.Count == MaxAimRecords)
      {
        _aimQueue.Dequeue();
      }
      _aimQueue.Enqueue(new AimRecord(Time.unscaledTime, _aimAngle));
    }

    private void ApplyBestDirection()
    {
      const float testTime = 0.2f;

      var reversedTime = Time.unscaledTime - testTime;
      AimRecord bestRecord;
      while (_aimQueue.Count > 0)
      {
        bestRecord = _aimQueue.Dequeue();
        if (bestRecord.Time > reversedTime)
        {
          _direction = Quaternion.Euler(0, 0, bestRecord.Angle) * Vector2.up;
          break;
        }
      }

      // 胖线计算射线
      var r = _swordConfig.radius;
      var hit = Physics2D.CircleCast(_center, r, _direction, RaycastDistance, CustomLayer.ReflectMask);
      _hitPoint = hit.point + hit.normal * r;
    }

    // 开始发射
    private void StartEmit()
    {
      ApplyBestDirection();
      _aimQueue.Clear();

      SetLinesVisible(false);
      _immortal.StartEmit(_hitPoint, _direction);
      _state = State.Disable;
    }

    // 取消瞄准
    private void CancelAim()
    {
      SetLinesVisible(false);
      _immortal.StopAim();
      _state = State.CancelAim;
    }

    // 绘制反射线
    private void DrawReflectLines()
    {
      Vector2 point = _center;
      Vector2 dir = _direction;

      for (int i = 0; i < _reflectTimes; i++)
      {
        Reflect(point, dir, out var cast, out var reflect);
        DrawLine(point, cast, i);
        point = cast;
        dir = reflect;
      }

      Reflect(point, dir, out var lastHit, out _);
      float lastLen = (lastHit - point).magnitude;
      if (lastLen > maxReflectLength)
      {
        lastHit = point + dir * maxReflectLength;
      }
      DrawLine(point, lastHit, _reflectTimes);
    }

    // 计算反射射线信息
    private void Reflect(Vector2 point, Vector2 dir, out Vector2 hit, out Vector2 reflect)
    {
      var r = _swordConfig.radius;
      var info = Physics2D.CircleCast(point, r, dir, RaycastDistance, CustomLayer.ReflectMask);
      hit = info.point + info.normal * r;
      reflect = Vector2.Reflect(dir, info.normal).normalized;
    }

    // 绘制射线
    private void DrawLine(Vector2 start, Vector2 end, int index)
    {
      var lineRenderer = _lineList[index];
      var mat = _matList[index];
      lineRenderer.SetPosition(0, start);
      lineRenderer.SetPosition(1, end);
      var len = (start - end).magnitude;
      mat.SetTextureScale(MainTexId, new Vector2(len * lineTile, 1));
    }

    private void Update()
    {
      if (_state == State.Disable)
      {
        return;
      }

      if (_state == State.ReadyAim)
      {
        DetectAimStart();
        return;
      }
      if (_state == State.Aiming)
      {
        UpdateAiming();
        return;
      }
      if (_state == State.CancelAim)
      {
        WaitAimCanceled();
        return;
      }
      if (_state == State.SelectUnit)
      {
        WaitSelectUnit();
      }
    }

    // 是否有触摸
    private bool IsTouch()
    {
      if (Input.touchCount > 0)
      {
        return true;
      }
      return false;
    }

    // 探测开始瞄准
    private void DetectAimStart()
    {
      if (!IsTouch())
      {
        return;
      }

      if (Stage.isTouchOnUI)
      {
        Debug.Log(GRoot.inst.touchTarget.name);
        return;
      }

      Vector2 dir = GetTouchDirection();
      float angle = GetDragAngle(dir);

      if (angle > -maxEmitAngle && angle < maxEmitAngle)
      {
        StartAim(dir, angle);
      }
    }

    // 瞄准中
    private void UpdateAiming()
    {
      if (IsTouch())
      {
        UpdateAimDirection();
        if (_state == State.Aiming)
        {
          DrawReflectLines();
        }
        return;
      }


      BattleSystem.EmitStart();
      StartEmit();
    }

    // 等待瞄准取消
    private void WaitAimCanceled()
    {
      if (IsTouch())
      {
        return;
      }
      _state = State.ReadyAim;
    }

    // 等待选取目标
    private void WaitSelectUnit()
    {
      if (!_touching)
      {
        if (IsTouch())
        {
          _touching = true;
          _touchPosition = Input.GetTouch(0).position;
        }
        return;
      }

      if (IsTouch())
      {
        _touchPosition = Input.GetTouch(0).position;
        return;
      }

      _touching = false;
      Vector3 pos = Vector3.zero;
#if UNITY_EDITOR || UNITY_STANDALONE_WIN
      pos = Input.mousePosition;
#else
      // the touch has ended, so GetTouch(0) is gone: the last position it had
      pos = _touchPosition;
#endif
      var target = Physics2D.OverlapCircle(_camera.ScreenToWorldPoint(pos), 0, 1 << CustomLayer.Monster);
      if (target)
      {
        OnSelectUnit?.Invoke(target);
      }
    }

    private struct AimRecord
    {
      public float Time;
      public float Angle;

      public AimRecord(float time, float angle)
      {
        Time = time;
        Angle = angle;
      }
    }

    private enum State
    {
      Disable,
      ReadyAim,
      Aiming,
      CancelAim,
      SelectUnit,
    }
  }
}

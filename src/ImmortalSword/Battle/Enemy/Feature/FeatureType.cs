namespace ImmortalSword.Battle.Enemy.Feature {
    /// <summary>
    /// Values are explicit and start at 15. Keep each number fixed, because anything stored as a
    /// number maps back by value.
    /// </summary>
    public enum FeatureType {
        /// <summary>
        /// An unset FeatureType field, such as one in a new FeatureEffect, defaults to None.
        /// </summary>
        None = 0,
        /// <summary>
        /// 治疗
        /// 移除所有禁锢；2回合不能攻击/快速移动；每3回合增加5%攻击力
        /// </summary>
        Treat = 15,
        /// <summary>
        /// 状态转化
        /// 施加随机负面增益(粘稠/诅咒/碎甲)；不能攻击/快速移动/分裂
        /// </summary>
        StateSwitch = 16,
        /// <summary>
        /// 吞噬
        /// 从兵团的剩余血量中，吞噬最大介质
        /// </summary>
        Devour = 17,
        /// <summary>
        /// 快速移动
        /// 若雷刑中发动，3回合的雷刑持续时间延长雷刑/雷刑群/龙卷风
        /// </summary>
        FastMove = 18,
        /// <summary>
        /// 分裂本体：仍可发动剩余技能 分裂方锁定 1
        /// 若附近有倍体分裂单元，满足条件也可分裂 分裂方锁定 1
        /// </summary>
        Division = 19,
        /// <summary>
        /// 旋转移动
        /// 从动态到发动此次技能期间的同列横向连线的怪物，原地旋转360度接受伤害
        /// </summary>
        Rotate = 20,
        /// <summary>
        /// 虚幻
        /// 全部怪物减半生命并不接受伤害
        /// </summary>
        Alpha = 21,
        /// <summary>
        /// 镜像复活：默认复活2回合
        /// 如果在虚幻，则剔除
        /// 如果在玛卡（眩晕、剔除），则剔除
        /// </summary>
        Recovery = 22,
        /// <summary>
        /// 必爆
        /// </summary>
        CriticalHit = 23,
        /// <summary>
        /// 剑阵-小抵抗：1回合
        /// 剑阵-中抵抗：3回合
        /// 剑阵-大抵抗：5回合
        /// 倒计时来自战场
        /// </summary>
        Defense = 24,
        /// <summary>
        /// 自爆变种：随机爆炸
        /// </summary>
        Burst = 25,
        /// <summary>
        /// 兵团下落
        /// </summary>
        Cyclone = 26,
    }
}

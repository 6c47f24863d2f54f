/*
 * Holds the buffs on one target and keeps them in step with it. Every addition is checked against
 * each present buff with the shared AddRule table. An added buff is enabled on the target, and a
 * removed one is disabled and then recycled through BattleSystem.BuffFactory. Trigger ticks the
 * living buffs and drops the expired ones, and Inherit copies another list's buffs without any
 * rule check.
 */
using System.Collections.Generic;

namespace ImmortalSword.Battle.Buff
{
    /// <summary>
    /// 规定了buff的添加和失效规则
    /// </summary>
    public class BuffList
    {
        /// <summary>
        /// This is static, so every list consults one shared table.
        /// </summary>
        private static readonly AddRule AddRule = new AddRule();
        private readonly IBuffTarget _target;
        private readonly List<BasicBuff> _list;

        public BuffList(IBuffTarget target)
        {
            _target = target;
            _list = new List<BasicBuff>();
        }

        public void Add(BuffType type, int group, int rounds, int arg0, int arg1)
        {
            var accept = true;
            int length = _list.Count;
            // The first pass only looks for a Reject anywhere in the list, so a rejected add
            // leaves the list untouched. For example, adding Alpha while Burn is present removes
            // nothing.
            for (int i = 0; i < length; i++)
            {
                if (AddRule.Check(type, _list[i].Type) == AddResult.Reject)
                {
                    accept = false;
                    break;
                }
            }

            if (!accept)
            {
                return;
            }

            // The loop runs backwards because RemoveInternal shrinks the list, which keeps the
            // lower indices valid.
            for (int i = length - 1; i >= 0; i--)
            {
                if (AddRule.Check(type, _list[i].Type) == AddResult.Remove)
                {
                    RemoveInternal(_list[i]);
                }
            }
            AddInternal(type, group, rounds, arg0, arg1);
        }

        public void Remove(BuffType type)
        {
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                if (type == _list[i].Type)
                {
                    RemoveInternal(_list[i]);
                }
            }
        }

        public void Remove(BuffType type, int group)
        {
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                if (type == _list[i].Type && group == _list[i].Group)
                {
                    RemoveInternal(_list[i]);
                }
            }
        }

        private void AddInternal(BuffType type, int group, int rounds, int arg0, int arg1)
        {
            var buff = BattleSystem.BuffFactory.Get(type, rounds, arg0, arg1);
            // The factory does not set Group, so it has to be assigned after Get.
            buff.Group = group;
            AddInternal(buff);
        }

        private void AddInternal(BasicBuff buff)
        {
            _list.Add(buff);
            buff.Enable(_target);
        }

        private void RemoveInternal(BasicBuff buff)
        {
            _list.Remove(buff);
            // The buff is disabled before it is recycled, so the state it needs to undo, such as
            // its effect handle, is still intact.
            buff.Disable(_target);
            BattleSystem.BuffFactory.Recycle(buff);
        }
        
        public void Inherit(BuffList other)
        {
            foreach (var buff in other._list)
            {
                // Rounds and arguments are zero here, so only what CopyTo copies carries over.
                // These buffs also bypass AddRule.
                var nBuff = BattleSystem.BuffFactory.Get(buff.Type, 0, 0, 0);
                buff.CopyTo(nBuff);
                AddInternal(nBuff);
            }
        }

        public void Trigger()
        {
            // A buff whose last trigger takes its count to 0 is removed on the next call. With 1
            // round, the first call triggers it and the second call removes it.
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                var buff = _list[i];
                if (buff.Alive)
                {
                    buff.Trigger(_target);
                }
                else
                {
                    RemoveInternal(buff);
                }
            }
        }

        public void Clear()
        {
            // Each buff is disabled and recycled, not just dropped from the list.
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                RemoveInternal(_list[i]);
            }
        }
    }
}

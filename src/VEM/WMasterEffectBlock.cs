/*
 * Wraps a native master effect block pointer as a WEffectBlock; WEffectManager builds it from
 * pointers returned by its native master-block calls, and the explicit cast hands that pointer
 * back.
 */
using System;

using VSM = Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VEM
{
    /// <summary>
    /// マスター効果ブロックのラッパークラスです
    /// </summary>
    public class WMasterEffectBlock : WEffectBlock
    {
        /// <summary>
        /// アンマネージオブジェクトへのアクセスを提供します
        /// </summary>
        public static explicit operator IntPtr(WMasterEffectBlock obj)
        {
            // Returns the pointer stored by the base class.
            return obj._cppObjPtr;
        }

        internal WMasterEffectBlock(IntPtr pBlock) : base(pBlock)
        {
        }

        /// <summary>
        /// 基底クラスをデリファレンスしてコピー構築する
        /// </summary>
        /// <param name="block">コピーする元の要素</param>
        public WMasterEffectBlock(WEffectBlock block) : base(block)
        {
        }
    }
}

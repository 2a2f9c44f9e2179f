/*
 * Range algorithms over half-open k_Iterator ranges, where the end argument points behind the last
 * element. Each method moves a Clone() of its arguments rather than the arguments themselves.
 */
using System;

namespace System.util.collections
{
	internal class k_Algorithm
	{
		public static k_Iterator Copy(k_Iterator ak_SrcFirst, k_Iterator ak_BehindSrcLast, k_Iterator ak_DstFirst)
		{
			k_Iterator lk_Src = ak_SrcFirst.Clone();
			k_Iterator lk_Dst = ak_DstFirst.Clone();
			while(lk_Src != ak_BehindSrcLast)
			{
				lk_Dst.Current = lk_Src.Current;
				lk_Src.Next();
				lk_Dst.Next();
			}
			return lk_Dst;
		}

		/// <summary>
		/// Both iterators step back before assigning, since each end points behind its range.
		/// Returns the first destination position written.
		/// </summary>
		public static k_Iterator CopyBackward(k_Iterator ak_SrcFirst, k_Iterator ak_BehindSrcLast, k_Iterator ak_BehindDstLast)
		{
			k_Iterator lk_Src = ak_BehindSrcLast.Clone();
			k_Iterator lk_Dst = ak_BehindDstLast.Clone();
			while(lk_Src != ak_SrcFirst)
			{
				lk_Src.Prev();
				lk_Dst.Prev();
				lk_Dst.Current = lk_Src.Current;
			}
			return lk_Dst;
		}

		public static void Fill(k_Iterator ak_DstFirst, k_Iterator ak_BehindDstLast, Object ak_Value)
		{
			k_Iterator lk_First = ak_DstFirst.Clone();
			while(lk_First != ak_BehindDstLast)
			{
				lk_First.Current = ak_Value;
				lk_First.Next();
			}
		}

		/// <summary>
		/// Returns ak_Last when no element matches; Object.Equals treats two nulls as equal.
		/// </summary>
		public static k_Iterator Find(k_Iterator ak_First, k_Iterator ak_Last, Object ak_Value)
		{
			k_Iterator lk_First = ak_First.Clone();
			while(lk_First != ak_Last)
			{
				if(Object.Equals(lk_First.Current, ak_Value))
				{	break;				}
				lk_First.Next();
			}
			return lk_First;
		}
	}
}

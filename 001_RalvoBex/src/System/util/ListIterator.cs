/*
 * Walks an ArrayList forward and backward with a cursor, and remembers the last returned index so
 * Remove can delete that element.
 */
using System;
using System.Collections;

namespace System.util
{		
	internal class ListIterator
	{
        private ArrayList col;
        private int cursor;
        private int lastRet = -1; 

		public ListIterator( ArrayList col )
		{
            this.col = col;
		}

        public bool HasNext()
	    {
            return (cursor!=col.Count);
        }

        public Object Next() 
		{
            Object next = col[cursor];
            lastRet = cursor++;
            return next;
        }

        public Object Previous() 
		{
            int i = cursor-1;
            Object previous = col[i];
	        lastRet = cursor = i;
            return previous;
        }

        /// <summary>
        /// After Next, the removed index lies before the cursor, so the cursor steps back and the
        /// following element is not skipped. After Previous, it stays.
        /// </summary>
        public void Remove() 
		{
            if (lastRet == -1)
                throw new InvalidOperationException();

            col.RemoveAt(lastRet);

			if ( lastRet < cursor )
				cursor--;

            lastRet = -1;
        }

	}
}

/*
 * Walks a list of wrappers as a non-generic enumerator, yielding each wrapper's raw Data rather
 * than the wrapper itself; the cursor starts before the first element.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zaltara.Client.Entities.Data
{
    internal class SOLLAVOArrayEnumerator : IEnumerator
    {
        private readonly List<SOLLAVODataWrapper> data;

        private int cursorIndex;

        public SOLLAVOArrayEnumerator(List<SOLLAVODataWrapper> data)
        {
            this.data = data;
            cursorIndex = -1;
        }

        void IEnumerator.Reset()
        {
            cursorIndex = -1;
        }

        bool IEnumerator.MoveNext()
        {
            // The cursor stops at Count, so calls to MoveNext past the end keep returning false;
            // with an empty list the first call already returns false.
            if (cursorIndex < data.Count) cursorIndex++;

            return cursorIndex != data.Count;
        }

        object IEnumerator.Current {
            get
            {
                if (cursorIndex < 0 || cursorIndex == data.Count)
                {
                    throw new InvalidOperationException();
                }
                else
                {
                    return data[cursorIndex].Data;
                }

            }
        }
    }
}

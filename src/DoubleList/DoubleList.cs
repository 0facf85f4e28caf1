/*
 * Declares a doubly linked node that holds previous and next links and an object payload,
 * alongside an empty list class.
 */
namespace DoubleList
{
    class DoubleListNode
    {
        DoubleListNode prev = null;
        DoubleListNode next = null;
        object data = null;
        private DoubleListNode() { }
        /// <summary>
        /// Only stores the given links; neighbouring nodes are not updated.
        /// </summary>
        private DoubleListNode(DoubleListNode _prev, DoubleListNode _next, object _data)
        {
            prev = _prev;
            next = _next;
            data = _data;
        }
    }

    class DoubleList
    {

    }
}

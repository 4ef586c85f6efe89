/*
 * Holds items in LinkItem nodes that callers keep as handles. Prepend returns the new node, and
 * MoveToHead and RemoveLink take a node back to relink or unlink it without searching. The head
 * and tail fields are the list's only state. No method here locks SyncRoot, so callers lock it
 * themselves.
 */
using System;
using System.Collections;

namespace LANNEVEL.Common.Collections
{
    /// <summary>
    /// A doubly linked list whose links stay valid while other links are moved or removed.
    /// Enumerates the items from head to tail.
    /// </summary>
    public class DoubleLinkedList : IEnumerable
    {
        public class LinkItem
        {
            public object Item;
            internal LinkItem Previous;
            internal LinkItem Next;
        }

        private LinkItem _oHead;
        private LinkItem _oTail;
        private object _oSyncRoot = new object();

        public object SyncRoot
        {
            get { return _oSyncRoot; }
        }

        /// <summary>
        /// The last link, or null when the list is empty
        /// </summary>
        public LinkItem TailLink
        {
            get { return _oTail; }
        }

        public LinkItem Prepend(object item)
        {
            LinkItem oLink = new LinkItem();
            oLink.Item = item;
            LinkAtHead(oLink);
            return oLink;
        }

        public void MoveToHead(LinkItem link)
        {
            RemoveLink(link);
            LinkAtHead(link);
        }

        /// <summary>
        /// For a link that is already unlinked, both pointers are null and it is not the head, so
        /// the list is left unchanged and removing twice is harmless. Clearing the pointers
        /// afterwards is what lets LinkAtHead relink it. Example: in B&lt;-&gt;A, removing A sets
        /// B.Next to null and the tail to B.
        /// </summary>
        public void RemoveLink(LinkItem link)
        {
            if (link.Previous != null)
            {
                link.Previous.Next = link.Next;
            }
            else if (_oHead == link)
            {
                _oHead = link.Next;
            }

            if (link.Next != null)
            {
                link.Next.Previous = link.Previous;
            }
            else if (_oTail == link)
            {
                _oTail = link.Previous;
            }

            link.Previous = null;
            link.Next = null;
        }

        public void Clear()
        {
            _oHead = null;
            _oTail = null;
        }

        public IEnumerator GetEnumerator()
        {
            for (LinkItem oLink = _oHead; oLink != null; oLink = oLink.Next)
            {
                yield return oLink.Item;
            }
        }

        /// <summary>
        /// Never sets link.Previous, so the link must arrive with it null, either new from Prepend
        /// or cleared by RemoveLink. Example: in list A, prepending B sets B.Next = A, A.Previous =
        /// B and head = B, while the tail stays A.
        /// </summary>
        private void LinkAtHead(LinkItem link)
        {
            link.Next = _oHead;

            if (_oHead != null)
            {
                _oHead.Previous = link;
            }

            _oHead = link;

            if (_oTail == null)
            {
                _oTail = link;
            }
        }
    }
}

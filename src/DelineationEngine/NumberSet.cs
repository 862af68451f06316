/*
 * Keeps a set of non-negative integers below a fixed capacity as a bitmap of 32-bit words, or of
 * 64-bit words when the capacity needs more than 65535 words of 32 bits. Each word with a non-zero
 * bitmap is also linked into a doubly linked list through prev and next indexes. GetOneItem can
 * therefore find a member by reading the list head instead of scanning empty words. AddItem and
 * RemoveItem keep the bits, the count and the list in step, while Contains only reads bits. A set
 * made by the parameterless constructor has no words, so every item is out of range until
 * Initialize is called.
 */
using System;

namespace LANNOLOR.Amelia.Tools.DelineationEngine
{
    /// <summary>
    /// A high-performance number set to storage a series of integers.
    /// </summary>
    public class NumberSet
    {
        /// <summary>
        /// Index values reserved to mean no word. A real 32-bit index never reaches 0xFFFF, because
        /// a 32-bit set has at most MAX_INDEX_32 words, numbered up to 0xFFFE.
        /// </summary>
        private const ushort INVALID_INDEX_32 = 0xFFFF;
        private const uint INVALID_INDEX_64 = 0xFFFFFFFF;
        /// <summary>
        /// Largest number of 32-bit words; a bigger set switches to the 64-bit layout, whose uint
        /// links can hold bigger indexes.
        /// </summary>
        private const int MAX_INDEX_32 = 0xFFFF;

        public NumberSet()
        {
            _items32 = new Items32[0];
            _items64 = null;
            _head = _tail = INVALID_INDEX_32;
            _numOfItems = 0;
        }

        public NumberSet(int numOfItems)
        {
            Initialize(numOfItems);
        }

        /// <summary>
        /// Sizes the words for numOfItems bits rounded up to whole words and clears every member.
        /// For example, 100 items need (100 + 31) / 32 = 4 words, so items 0 to 127 are accepted.
        /// Above 65535 words, that is above 2,097,120 items, 64-bit words are used. Zero or
        /// negative input throws.
        /// </summary>
        public void Initialize(int numOfItems)
        {
            // The sum is done in long so that a numOfItems near int.MaxValue does not overflow
            // before the division.
            int n32 = (int)((numOfItems + 31L) / 32L);
            if (n32 <= 0)
            {
                throw new ArgumentOutOfRangeException("numOfItems", numOfItems, "Number of items must be greater than 0.");
            }

            if (MAX_INDEX_32 < n32)
            {
                int n64 = (int)((numOfItems + 63L) / 64L);
                _items64 = new Items64[n64];
                _items32 = null;
                for (int i = 0; i < n64; i++)
                {
                    _items64[i].bitmap = 0;
                    _items64[i].prev = _items64[i].next = INVALID_INDEX_64;
                }
                _head = _tail = INVALID_INDEX_64;
            }
            else
            {
                _items32 = new Items32[n32];
                _items64 = null;
                for (int i = 0; i < n32; i++)
                {
                    _items32[i].bitmap = 0;
                    _items32[i].next = _items32[i].prev = INVALID_INDEX_32;
                }
                _head = _tail = INVALID_INDEX_32;
            }
            _numOfItems = 0;
        }

        /// <summary>
        /// Finds the item's word and bit and tests that bit; an out-of-range item throws rather
        /// than returning false. For example, item 70 in the 32-bit layout is word 2, bit 6.
        /// </summary>
        public bool Contains(int item)
        {
            if (_items32 != null)
            {
                if (item < 0 || item >= _items32.Length * 32)
                {
                    throw new ArgumentOutOfRangeException("item", item, "Argument must be from 0 to " + (_items32.Length * 32 - 1) + ".");
                }

                int word = item / 32;
                int bit = item % 32;

                uint bitmap = _items32[word].bitmap;
                if (bitmap == 0) return false;

                return ((bitmap >> bit) & 0x1) == 1;
            }
            else
            {
                if (item < 0 || item >= _items64.Length * 64)
                {
                    throw new ArgumentOutOfRangeException("item", item, "Argument must be from 0 to " + (_items64.Length * 64L - 1) + ".");
                }

                int word = item / 64;
                int bit = item % 64;

                ulong bitmap = _items64[word].bitmap;
                if (bitmap == 0) return false;

                return ((bitmap >> bit) & 0x1) == 1;
            }
        }

        /// <summary>
        /// Sets the item's bit. A word that was empty before is appended at the list tail, so the
        /// list holds words in the order they last became non-empty.
        /// </summary>
        public void AddItem(int item)
        {
            if (_items32 != null)
            {
                if (item < 0 || item >= _items32.Length * 32)
                {
                    throw new ArgumentOutOfRangeException("item", item, "Argument must be from 0 to " + (_items32.Length * 32 - 1) + ".");
                }

                int word = item / 32;
                int bit = item % 32;

                uint oldBitmap = _items32[word].bitmap;
                uint newBitmap = oldBitmap | ((uint)1 << bit);
                _items32[word].bitmap = newBitmap;

                // The bit was already set, so a duplicate add leaves the count unchanged.
                if (oldBitmap == newBitmap) return;
                _numOfItems++;

                // Only a word going from empty to non-empty joins the list; a word that already
                // held bits is in it already.
                if (oldBitmap != 0) return;

                // An empty list takes the word as both head and tail. The word's own links are
                // already invalid here, since Initialize and RemoveItem leave unlisted words that
                // way.
                if (_tail == INVALID_INDEX_32)
                {
                    _head = _tail = (ushort)word;
                }
                else
                {
                    _items32[_tail].next = (ushort)word;
                    _items32[word].prev = (ushort)_tail;
                    _items32[word].next = INVALID_INDEX_32;
                    _tail = (ushort)word;
                }
            }
            else
            {
                if (item < 0 || item >= _items64.Length * 64)
                {
                    throw new ArgumentOutOfRangeException("item", item, "Argument must be from 0 to " + (_items64.Length * 64L - 1) + ".");
                }

                int word = item / 64;
                int bit = item % 64;

                ulong oldBitmap = _items64[word].bitmap;
                ulong newBitmap = oldBitmap | ((ulong)1 << bit);
                _items64[word].bitmap = newBitmap;

                if (oldBitmap == newBitmap) return;
                _numOfItems++;

                if (oldBitmap != 0) return;

                if (_tail == INVALID_INDEX_64)
                {
                    _head = _tail = (uint)word;
                }
                else
                {
                    _items64[_tail].next = (uint)word;
                    _items64[word].prev = _tail;
                    _items64[word].next = INVALID_INDEX_64;
                    _tail = (uint)word;
                }
            }
        }

        /// <summary>
        /// Clears the item's bit; removing an absent item changes nothing. A word that becomes
        /// empty is unlinked, moving the head or tail if it sat at an end. Its links are then reset
        /// so a later AddItem can relink it.
        /// </summary>
        public void RemoveItem(int item)
        {
            if (_items32 != null)
            {
                if (item < 0 || item >= _items32.Length * 32)
                {
                    throw new ArgumentOutOfRangeException("item", item, "Argument must be from 0 to " + (_items32.Length * 32 - 1) + ".");
                }

                int word = item / 32;
                int bit = item % 32;

                uint oldBitmap = _items32[word].bitmap;
                uint newBitmap = oldBitmap & ~((uint)1 << bit);
                _items32[word].bitmap = newBitmap;

                if (oldBitmap == newBitmap) return;
                _numOfItems--;

                // Words that still hold bits stay in the list.
                if (newBitmap != 0) return;

                if (_items32[word].prev != INVALID_INDEX_32)
                {
                    _items32[_items32[word].prev].next = _items32[word].next;
                }
                else
                {
                    _head = _items32[word].next;
                }

                if (_items32[word].next != INVALID_INDEX_32)
                {
                    _items32[_items32[word].next].prev = _items32[word].prev;
                }
                else
                {
                    _tail = _items32[word].prev;
                }

                _items32[word].prev =
                _items32[word].next = INVALID_INDEX_32;
            }
            else
            {
                if (item < 0 || item >= _items64.Length * 64)
                {
                    throw new ArgumentOutOfRangeException("item", item, "Argument must be from 0 to " + (_items64.Length * 64L - 1) + ".");
                }

                int word = item / 64;
                int bit = item % 64;

                ulong oldBitmap = _items64[word].bitmap;
                ulong newBitmap = oldBitmap & ~((ulong)1 << bit);
                _items64[word].bitmap = newBitmap;

                if (oldBitmap == newBitmap) return;
                _numOfItems--;

                if (newBitmap != 0) return;

                if (_items64[word].prev != INVALID_INDEX_64)
                {
                    _items64[_items64[word].prev].next = _items64[word].next;
                }
                else
                {
                    _head = _items64[word].next;
                }

                if (_items64[word].next != INVALID_INDEX_64)
                {
                    _items64[_items64[word].next].prev = _items64[word].prev;
                }
                else
                {
                    _tail = _items64[word].prev;
                }

                _items64[word].prev =
                _items64[word].next = INVALID_INDEX_64;
            }
        }

        /// <summary>
        /// Returns the lowest member in the head word without removing it; the set throws when
        /// empty. This is not necessarily the smallest member of the set, since the head is the
        /// earliest-added word still in the list. The bit is found by halving the word down to a
        /// non-zero byte and reading that byte's lowest set bit from lookupTable. Example: head
        /// word 3 with bitmap 0x00000100 has a non-zero low 16 bits and zero low 8 bits, so bitPos
        /// is lookupTable[1] + 8 = 8 and the result is 3 * 32 + 8 = 104.
        /// </summary>
        public int GetOneItem()
        {
            if (IsEmpty) throw new Exception("Set is empty.");

            if (_items32 != null)
            {
                uint bitmap = _items32[_head].bitmap;
                int bitPos;
                if ((bitmap & 0x0000ffffU) > 0)
                {
                    if ((bitmap & 0x000000ffU) > 0)
                    {
                        bitPos = lookupTable[bitmap & 0xff];
                    }
                    else
                    {
                        bitPos = lookupTable[(bitmap >> 8) & 0xff] + 8;
                    }
                }
                else
                {

                    if ((bitmap & 0x00ff0000U) > 0)
                    {
                        bitPos = lookupTable[(bitmap >> 16) & 0xff] + 16;
                    }
                    else
                    {
                        // Reached only when the lower 24 bits are zero; a listed word is never
                        // empty, so the top byte is non-zero here.
                        bitPos = lookupTable[((bitmap >> 24) & 0xff)] + 24;
                    }
                }

                return (int)(_head * 32U + bitPos);
            }
            else
            {
                // The same search over eight bytes: first the 32-bit half, then the 16-bit
                // quarter, then the byte.
                ulong bitmap = _items64[_head].bitmap;
                int bitPos;
                if ((bitmap & 0x00000000ffffffffUL) > 0)
                {
                    if ((bitmap & 0x000000000000ffffUL) > 0)
                    {
                        if ((bitmap & 0x00000000000000ffUL) > 0)
                        {
                            bitPos = lookupTable[bitmap & 0xff];
                        }
                        else
                        {
                            bitPos = lookupTable[(bitmap >> 8) & 0xff] + 8;
                        }
                    }
                    else
                    {

                        if ((bitmap & 0x0000000000ff0000UL) > 0)
                        {
                            bitPos = lookupTable[(bitmap >> 16) & 0xff] + 16;
                        }
                        else
                        {
                            bitPos = lookupTable[((bitmap >> 24) & 0xff)] + 24;
                        }
                    }
                }
                else
                {
                    if ((bitmap & 0x0000ffff00000000UL) > 0)
                    {
                        if ((bitmap & 0x000000ff00000000UL) > 0)
                        {
                            bitPos = lookupTable[(bitmap >> 32) & 0xff] + 32;
                        }
                        else
                        {
                            bitPos = lookupTable[((bitmap >> 40) & 0xff)] + 40;
                        }
                    }
                    else
                    {

                        if ((bitmap & 0x00ff000000000000UL) > 0)
                        {
                            bitPos = lookupTable[(bitmap >> 48) & 0xff] + 48;
                        }
                        else
                        {
                            bitPos = lookupTable[((bitmap >> 56) & 0xff)] + 56;
                        }
                    }
                }

                return (int)(_head * 64U + bitPos);
            }
        }

        /// <summary>
        /// A word is listed exactly while its bitmap is non-zero, so an empty list means no
        /// members.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return _items32 != null ? (_head == INVALID_INDEX_32) : (_head == INVALID_INDEX_64);
            }
        }

        public int Count
        {
            get { return _numOfItems; }
        }

        /// <summary>
        /// One 32-bit bitmap word plus its links in the list of non-empty words, with
        /// INVALID_INDEX_32 marking a missing neighbour.
        /// </summary>
        private struct Items32
        {
            public uint bitmap;
            public ushort prev; // Prev index
            public ushort next; // Next index
        }

        /// <summary>
        /// The 64-bit counterpart of Items32, with uint links and INVALID_INDEX_64 for a missing
        /// neighbour.
        /// </summary>
        private struct Items64
        {
            public ulong bitmap;
            public uint prev;
            public uint next;
        }

        /// <summary>
        /// Fills lookupTable with the position of the lowest set bit of each byte value from 1 to
        /// 255; for example, 12 (binary 1100) maps to 2 and 128 maps to 7.
        /// </summary>
        static NumberSet()
        {
            lookupTable = new byte[256];
            lookupTable[0] = 123;
            for (uint i = 1; i < 256; i++)
            {
                for (byte bit = 0; bit < 8; bit++)
                {
                    if (((i >> bit) & 0x1) == 1)
                    {
                        lookupTable[i] = bit;
                        break;
                    }
                }
            }
        }

        private Items32[] _items32;
        private Items64[] _items64;
        /// <summary>
        /// First and last listed words in whichever array is in use; in the 32-bit layout they
        /// never exceed 0xFFFF.
        /// </summary>
        private uint _head, _tail;
        /// <summary>
        /// Number of distinct members, changed by AddItem and RemoveItem only when a bit actually
        /// flips.
        /// </summary>
        private int _numOfItems;

        private static byte[] lookupTable;
    }
}

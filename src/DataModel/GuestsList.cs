/*
 * Keeps one shared list of guests, reached through getGuestList. addGuest inserts a new guest or
 * updates an existing one, using the guest id as the key. getGuestById and RemoveGuest scan the
 * list in order and act on the first match. getList hands out the live list itself.
 */
using System;
using System.Collections.Generic;

namespace DorraBex.DataModel
{
    public class GuestsList
    {
        private List<Guest> lst = new List<Guest>();
        private static GuestsList guestlist;
        /// <summary>
        /// Creates the instance lazily on the first call; the private constructor keeps this the
        /// only way in.
        /// </summary>
        public static GuestsList getGuestList()
        {
            if (guestlist == null)
            {
                guestlist = new GuestsList();
            }
            return guestlist;
        }

        private GuestsList() 
        { 
        }

        /// <summary>
        /// Adds a guest or refreshes one with the same id; a new guest gets prevDocid, while the
        /// previous doctor and reply flag of an existing guest stay as they were.
        /// </summary>
        public Guest addGuest(string name, string id, string presence, string docid, string bid, string prevDocid="")
        {
            // The lookup by id chooses between the two branches, so the id acts as the key.
            Guest old = getGuestById(id);
            if (old == null)
            {
                Guest newGuest = new Guest();
                newGuest.setCount(0);
                newGuest.setId(id);
                newGuest.setName(name);
                newGuest.setPresence(presence);
                newGuest.setDocid(docid);
                newGuest.setBid(bid);
                newGuest.setPrevDocid(prevDocid);
                lst.Add(newGuest);
                return newGuest;
            }
            else
            {
                // Both branches clear the unread count. For example, adding name A with id g1 and
                // then name B with id g1 returns the same Guest, now named B, with a count of 0.
                old.setCount(0);
                old.setId(id);
                old.setName(name);
                old.setPresence(presence);
                old.setDocid(docid);
                old.setBid(bid);
                return old;
            }
        }

        /// <summary>
        /// Returns null when no guest has that id.
        /// </summary>
        public Guest getGuestById(string guestid)
        {
            foreach (Guest guest in lst)
            {
                if (guest.getId().Equals(guestid))
                {
                    return guest;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the internal list, not a copy, so changes made through it alter this collection.
        /// </summary>
        public List<Guest> getList()
        {
            return lst;
        }

        public void RemoveGuest(string id)
        {
            foreach (Guest guest in lst)
            {
                if (guest.getId().Equals(id))
                {
                    // Returning right after Remove stops the foreach before it moves on over the
                    // changed list, which would throw.
                    lst.Remove(guest);
                    return;
                }
            }
        }
    }
}

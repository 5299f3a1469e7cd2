/*
 * Adapts a list of page slots to an Android ViewPager. The slot list starts as a copy of the given
 * names, and InstantiateItem yields null for any slot that does not hold a View until AddView
 * replaces its entry with one. Count follows the names list. After each AddView,
 * NotifyDataSetChanged makes the pager ask for positions again through GetItemPosition.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using System.Collections;
using Android.Support.V4.View;

namespace HMI.CommonAndroid.Views
{
    class MainPagerAdapter : PagerAdapter
    {
        ArrayList views = new ArrayList();
        ArrayList names = new ArrayList();
        public ArrayList Names
        {
            get { return names;} 
        }

        public MainPagerAdapter(ArrayList listNames)
        {
            names = listNames;
            // Each name fills a placeholder slot, so views has one entry per name and AddView can
            // assign by index.
            views.AddRange(names);
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            int index = views.IndexOf(@object);
            if (index == -1)
                return PositionNone;
            else
                return index;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (position >= Count)
                return null;

            object obj = views[position];
            if (obj is View)
            {
                View v = (View)obj;
                // DestroyItem only detaches a page, so a view still in views may be added again;
                // this check keeps it from being added to the container twice.
                if (container.IndexOfChild(v) == -1)
                    container.AddView(v);
                return v;
            }
            return null;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            if (@object != null)
                container.RemoveView((View)@object);
        }
        
        public override int Count
        {
            get { return names.Count; }
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return view == @object;
        }

        public int AddView(View v, int index)
        {
            views[index] = v;
            NotifyDataSetChanged();
            return index;
        }

        public bool IsViewExists(View newPage)
        {
            if (views.IndexOf(newPage) == -1)
                return false;
            return true;
        }
    }
}

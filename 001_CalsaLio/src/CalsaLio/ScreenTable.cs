using System.Collections.Generic;

namespace CalsaLio
{
    /**
     * The graphics screens (SCREEN id, ...) by id.  The interpreter thread
     * looks screens up while each screen's own thread adds and removes it, so
     * every member locks the table (callers may also lock it themselves).
     */
    public class ScreenTable
    {
        private Dictionary<int, GraphicsScreen> screens = new Dictionary<int, GraphicsScreen>();

        /**
         * @return GraphicsScreen - the screen with this id, or null
         */
        public GraphicsScreen getScreen(int id)
        {
            lock (this)
            {
                GraphicsScreen screen;
                if (screens.TryGetValue(id, out screen))
                    return screen;
                return null;
            }
        }

        /**
         * add a screen, replacing any screen with the same id
         */
        public void addScreen(int id, GraphicsScreen screen)
        {
            lock (this)
            {
                screens[id] = screen;
            }
        }

        /**
         * remove the screen with this id if it is this screen (nothing happens otherwise)
         */
        public void removeScreen(int id, GraphicsScreen screen)
        {
            lock (this)
            {
                GraphicsScreen current;
                if (screens.TryGetValue(id, out current) && current == screen)
                    screens.Remove(id);
            }
        }

        /**
         * close every screen and empty the table
         */
        public void removeAll()
        {
            List<GraphicsScreen> toClose;
            lock (this)
            {
                toClose = new List<GraphicsScreen>(screens.Values);
                screens.Clear();
            }
            // outside the lock: shutdown() waits for the screen's thread,
            // which may itself be waiting for this lock in removeScreen
            foreach (GraphicsScreen screen in toClose)
            {
                if (screen == null)
                    continue;
                try
                {
                    screen.shutdown();
                }
                catch (System.Exception)
                {
                    // the window was already closing on its own thread
                }
            }
        }

        /**
         * a snapshot of the table, sorted by id
         */
        public ScreenMap[] Screens
        {
            get
            {
                lock (this)
                {
                    List<int> ids = new List<int>(screens.Keys);
                    ids.Sort();
                    ScreenMap[] result = new ScreenMap[ids.Count];
                    for (int i = 0; i < ids.Count; i++)
                    {
                        result[i] = new ScreenMap();
                        result[i].id = ids[i];
                        result[i].screen = screens[ids[i]];
                    }
                    return result;
                }
            }
        }
    }
}

/*
 * Delegate types the routers' events use: Void_Object passes a sender, and Void_Bool passes a
 * bool, as FitAvailableRouter does.
 */
namespace BeamPeek.Interfaces {
    public static class Events {
        public delegate void Void_Object(object sender);
        public delegate void Void_Bool(bool b);
    }
}

/*
 * Provides window focus, blur and fullscreen entry points whose bodies are empty, so calling them
 * has no effect.
 */
using System;

namespace WebGLSupport
{
    static class WebGLWindowPlugin
    {
        public static void WebGLWindowOnFocus (Action cb)
        {
        }
        public static void WebGLWindowOnBlur (Action cb)
        {
        }
        public static void WebGLWindowInjectFullscreen()
        {
        }
    }
}

// Stand-in for MonoGame for Android (Microsoft.Xna.Framework and its Graphics, Content,
// Input.Touch and Media namespaces): the members the app calls. The math types do their real
// arithmetic; the game's window is an Android view; drawing is recorded, not rendered, so the
// Host can list what the last frame drew.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero { get { return new Vector2(0, 0); } }

        public static float Distance(Vector2 a, Vector2 b)
        {
            float dx = a.X - b.X, dy = a.Y - b.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector2 v && v == this; }
        public override int GetHashCode() { return HashCode.Combine(X, Y); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public bool Contains(Vector2 point) { return point.X >= X && point.X < X + Width && point.Y >= Y && point.Y < Y + Height; }

        public static bool operator ==(Rectangle a, Rectangle b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Rectangle r && r == this; }
        public override int GetHashCode() { return HashCode.Combine(X, Y, Width, Height); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}"; }
    }

    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a)
        {
            R = (byte)Math.Clamp(r, 0, 255); G = (byte)Math.Clamp(g, 0, 255); B = (byte)Math.Clamp(b, 0, 255); A = (byte)Math.Clamp(a, 0, 255);
        }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static bool operator ==(Color a, Color b) { return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Color c && c == this; }
        public override int GetHashCode() { return HashCode.Combine(R, G, B, A); }
        public override string ToString() { return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}"; }
    }

    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
    }

    public class GameTime
    {
        public TimeSpan TotalGameTime { get; set; }
        public TimeSpan ElapsedGameTime { get; set; }
        public GameTime() { }
        public GameTime(TimeSpan total, TimeSpan elapsed) { TotalGameTime = total; ElapsedGameTime = elapsed; }
    }

    /// <summary>The game's window: an Android view the activity shows.</summary>
    public class GameWindow : Android.Views.View
    {
        /// <summary>
        /// ClientBounds is always 800 by 480 here, from Game's fixed sizes. In MonoGame it reports
        /// the real window size.
        /// </summary>
        public GameWindow(Game game) : base(null) { Game = game; }
        public Game Game { get; }
        public Rectangle ClientBounds { get { return new Rectangle(0, 0, Game.ScreenWidth, Game.ScreenHeight); } }
    }

    public class Game
    {
        readonly Stopwatch _clock = new Stopwatch();
        TimeSpan _lastTick;

        public static Android.App.Activity Activity { get; set; }

        public Game()
        {
            Window = new GameWindow(this);
            Content = new ContentManager();
            GraphicsDevice = new GraphicsDevice(ScreenWidth, ScreenHeight);
        }

        public int ScreenWidth { get; } = 800;
        public int ScreenHeight { get; } = 480;
        public GameWindow Window { get; }
        public ContentManager Content { get; set; }
        public GraphicsDevice GraphicsDevice { get; }
        public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);
        public bool IsRunning { get; private set; }

        protected virtual void Initialize() { }
        protected virtual void LoadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        /// <summary>Initializes and loads the game; the Host then runs its frames.</summary>
        public void Run()
        {
            // Unlike MonoGame, Run starts no frame loop; frames come only from Tick. Run also
            // calls LoadContent itself, which MonoGame leaves to the base Initialize.
            Initialize();
            LoadContent();
            _clock.Start();
            IsRunning = true;
        }

        /// <summary>One frame: Update, then Draw into a fresh record of what is drawn.</summary>
        public void Tick()
        {
            TimeSpan now = _clock.Elapsed;
            // ElapsedGameTime is the wall time since the previous Tick, or since Run on the first
            // Tick. MonoGame's default fixed time step would pass TargetElapsedTime instead.
            var time = new GameTime(now, now - _lastTick);
            _lastTick = now;
            Update(time);
            GraphicsDevice.BeginFrame();
            Draw(time);
        }
    }

    /// <summary>Stand-in for the activity class MonoGame's Android games derive from.</summary>
    public class AndroidGameActivity : Android.App.Activity
    {
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }
    public enum SurfaceFormat { Color = 0 }

    /// <summary>One recorded draw: a texture or a string at a screen position.</summary>
    public class DrawRecord
    {
        public string Texture { get; set; }
        public string Text { get; set; }
        public Vector2 Position { get; set; }
        public Color Color { get; set; }
    }

    public class GraphicsDevice
    {
        public GraphicsDevice(int width, int height) { }
        public List<DrawRecord> LastFrame { get; private set; } = new List<DrawRecord>();
        List<DrawRecord> _frame = new List<DrawRecord>();

        internal void BeginFrame() { _frame = new List<DrawRecord>(); }
        internal void Record(DrawRecord record) { _frame.Add(record); LastFrame = _frame; }
        /// <summary>
        /// Clear fills nothing and ignores its color, unlike MonoGame. It only publishes the frame
        /// recorded so far.
        /// </summary>
        public void Clear(Color color) { LastFrame = _frame; }
    }

    public class Texture2D
    {
        public Texture2D(GraphicsDevice device, int width, int height) { Width = width; Height = height; }
        public Texture2D(GraphicsDevice device, int width, int height, bool mipmap, SurfaceFormat format) : this(device, width, height) { }
        public string Name { get; set; }
        public int Width { get; }
        public int Height { get; }
        /// <summary>
        /// The data is ignored; MonoGame copies it into the texture.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct { }
    }

    /// <summary>A font from a minimal description.</summary>
    public class SpriteFont
    {
        public SpriteFont(float size) { Size = size; }
        public float Size { get; }
    }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice device) { GraphicsDevice = device; }
        public GraphicsDevice GraphicsDevice { get; }

        /// <summary>
        /// Begin and End check nothing here. MonoGame throws when they are called out of order or
        /// when Draw is called outside them.
        /// </summary>
        public void Begin() { }
        public void End() { }

        void Record(Texture2D texture, Vector2 position, Color color)
        {
            GraphicsDevice.Record(new DrawRecord { Texture = texture.Name ?? "(generated)", Position = position, Color = color });
        }

        public void Draw(Texture2D texture, Vector2 position, Color color) { Record(texture, position, color); }
        public void Draw(Texture2D texture, Rectangle destination, Color color) { Record(texture, new Vector2(destination.X, destination.Y), color); }
        /// <summary>
        /// These overloads record only the texture name and the top-left position. Source,
        /// rotation, origin, scale and effects are ignored.
        /// </summary>
        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color) { Record(texture, position, color); }
        public void Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color color) { Record(texture, new Vector2(destination.X, destination.Y), color); }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { Record(texture, position, color); }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { Record(texture, position, color); }
        public void Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { Record(texture, new Vector2(destination.X, destination.Y), color); }

        /// <summary>
        /// The font is ignored. MonoGame's DrawString throws for characters the font lacks unless
        /// the font has a default character.
        /// </summary>
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            GraphicsDevice.Record(new DrawRecord { Text = text, Position = position, Color = color });
        }
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            DrawString(font, text, position, color);
        }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>Loads content through the asset manager: textures from Content/NAME.png, fonts
    /// from Content/NAME.spritefont (an XML description with a Size element).</summary>
    public class ContentManager
    {
        public string RootDirectory { get; set; } = "Content";

        /// <summary>
        /// Reads raw PNG and spritefont assets and builds a new object on every call. MonoGame
        /// loads compiled .xnb content and returns the cached object for a name loaded before. Any
        /// other type, Song included, throws here.
        /// </summary>
        public T Load<T>(string assetName)
        {
            if (typeof(T) == typeof(Texture2D))
            {
                using (Stream stream = Android.Content.Res.AssetManager.Instance.Open(RootDirectory + "/" + assetName + ".png"))
                {
                    var bitmap = Android.Graphics.BitmapFactory.DecodeStream(stream)
                        ?? throw new InvalidDataException(assetName + " is not a PNG");
                    return (T)(object)new Texture2D(null, bitmap.Width, bitmap.Height) { Name = assetName };
                }
            }
            if (typeof(T) == typeof(SpriteFont))
            {
                using (Stream stream = Android.Content.Res.AssetManager.Instance.Open(RootDirectory + "/" + assetName + ".spritefont"))
                {
                    var size = System.Linq.Enumerable.First(XDocument.Load(stream).Root.Descendants("Size"));
                    return (T)(object)new SpriteFont(float.Parse(size.Value, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            throw new NotSupportedException("No loader for " + typeof(T).Name);
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class Song
    {
        public string Name { get; set; }
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    /// <summary>
    /// FreeDrag and DragComplete have values of their own here; in MonoGame they are 32 and 256.
    /// </summary>
    [Flags]
    public enum GestureType { None = 0, Tap = 1, FreeDrag = 2, DragComplete = 4 }

    public struct GestureSample
    {
        public GestureSample(GestureType type, Vector2 position, Vector2 delta) { GestureType = type; Position = position; Delta = delta; }
        public GestureType GestureType { get; }
        public Vector2 Position { get; }
        public Vector2 Delta { get; }
    }

    /// <summary>Gestures the Host delivers from the tap and drag commands.</summary>
    public static class TouchPanel
    {
        static readonly Queue<GestureSample> _gestures = new Queue<GestureSample>();

        public static GestureType EnabledGestures { get; set; }
        public static bool IsGestureAvailable { get { lock (_gestures) { return _gestures.Count > 0; } } }

        public static GestureSample ReadGesture() { lock (_gestures) { return _gestures.Dequeue(); } }

        public static void AddGesture(GestureSample gesture)
        {
            lock (_gestures)
            {
                if ((EnabledGestures & gesture.GestureType) != 0)
                {
                    _gestures.Enqueue(gesture);
                }
            }
        }
    }
}

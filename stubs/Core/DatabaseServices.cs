// Stand-in of the CAD program's database (AutoCAD's Autodesk.AutoCAD.DatabaseServices, BricsCAD's
// Teigha.DatabaseServices), written from what the plug-ins call: handles, objects, transactions that commit or undo,
// dictionaries, Xrecords, result buffers, the text style and block tables, polylines. The drawing is the plain-text
// stand-in drawing file (see stubs/README.md), read and written by StandIn.DrawingFile.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;
#if BRICSCAD
using Teigha.Geometry;
namespace Teigha.DatabaseServices
#else
using Autodesk.AutoCAD.Geometry;
namespace Autodesk.AutoCAD.DatabaseServices
#endif
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }
    public enum FileOpenMode { OpenForReadAndReadShare, OpenForReadAndWriteNoShare, OpenForReadAndAllShare, OpenTryForReadShare }
    public enum DwgVersion { Current }
    public enum AnnotativeStates { NotApplicable, False, True }

    public enum DxfCode { Start = 0, Text = 1, XCoordinate = 10, Real = 40, Int16 = 70, Int32 = 90 }

    public enum LispDataType
    {
        None = 5000, Double = 5001, Point2d = 5002, Int16 = 5003, Angle = 5004, Text = 5005, ObjectId = 5006,
        SelectionSet = 5007, Orientation = 5008, Point3d = 5009, Int32 = 5010, Void = 5014, ListBegin = 5016,
        ListEnd = 5017, DottedPair = 5018, Nil = 5019, T_atom = 5021
    }

    public partial struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X");
    }

    public partial struct ObjectId
    {
        internal ObjectId(Database db, long handle) { Database = db; this.handle = handle; }
        readonly long handle;
        public static ObjectId Null => default(ObjectId);
        public Database Database { get; }
        public Handle Handle => new Handle(handle);
        public bool IsNull => Database == null || handle == 0;
        public bool IsValid => !IsNull && Database.Find(handle) != null;
        internal DBObject Target => IsNull ? null : Database.Find(handle);
        public DBObject GetObject(OpenMode mode) => Database.TransactionManager.TopTransaction.GetObject(this, mode);
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override bool Equals(object o) => o is ObjectId i && i.handle == handle && i.Database == Database;
        public override int GetHashCode() => handle.GetHashCode();
        public override string ToString() => "(" + handle + ")";
    }

    public partial class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }
    }

    public partial class DBObject : IDisposable
    {
        internal long handle;
        public Database Database { get; internal set; }
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(Database, handle);
        public ObjectId Id => ObjectId;
        public Handle Handle => new Handle(handle);
        public ObjectId OwnerId { get; internal set; }
        internal bool writeEnabled;
        public void UpgradeOpen() { writeEnabled = true; }
        /// <summary>Throws, as the CAD program does, when a change reaches a database object opened for read.</summary>
        internal void AssertWriteEnabled() { if (Database != null && !writeEnabled) throw new InvalidOperationException("eNotOpenForWrite"); }
        public void Dispose() { }

        /// <summary>Reads this object's properties from the drawing file (or a transaction's snapshot).</summary>
        protected internal virtual void Load(DwgFiler f) { }
        /// <summary>Writes this object's properties to the drawing file (or a transaction's snapshot).</summary>
        protected internal virtual void Save(DwgFiler f) { }
        /// <summary>The objects this one holds (dictionary entries, table records, block entities), for undo.</summary>
        internal virtual object SaveOwned() => null;
        internal virtual void LoadOwned(object owned) { }
        /// <summary>The DXF name that a selection filter's group 0 matches.</summary>
        internal virtual string DxfName => GetType().Name.ToUpperInvariant();
    }

    public partial class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        protected internal override void Load(DwgFiler f) { base.Load(f); Layer = f.Str("layer", "0"); }
        protected internal override void Save(DwgFiler f) { base.Save(f); f.Set("layer", Layer); }
    }

    public partial class Curve : Entity
    {
        /// <summary>The vertices that a stand-in surface reads from a polyline (its elevation as Z).</summary>
        internal virtual Point3d[] VertexPoints() => new Point3d[0];
    }

    /// <summary>A lightweight polyline: 2D vertices at one elevation.</summary>
    public partial class Polyline : Curve
    {
        readonly List<Point2d> points = new List<Point2d>();
        public double Elevation { get; set; }
        public bool Closed { get; set; }
        public int NumberOfVertices => points.Count;
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) => points.Insert(index, pt);
        public Point2d GetPoint2dAt(int index) => points[index];
        public Point3d GetPoint3dAt(int index) => new Point3d(points[index].X, points[index].Y, Elevation);
        internal override Point3d[] VertexPoints() => Enumerable.Range(0, points.Count).Select(GetPoint3dAt).ToArray();
        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Elevation = f.Num("elevation");
            Closed = f.Bool("closed");
            points.Clear();
            points.AddRange(f.Points("points").Select(p => new Point2d(p.X, p.Y)));
        }
        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("elevation", Elevation);
            f.Set("closed", Closed);
            f.Set("points", points.Select(p => new Point3d(p.X, p.Y, 0)).Select(p => new object[] { p.X, p.Y }));
        }
    }

    /// <summary>A 2D polyline: vertices at one elevation.</summary>
    public partial class Polyline2d : Curve
    {
        internal readonly List<Point3d> points = new List<Point3d>();
        public double Elevation { get; set; }
        public bool Closed { get; set; }
        internal override Point3d[] VertexPoints() => points.Select(p => new Point3d(p.X, p.Y, Elevation)).ToArray();
        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Elevation = f.Num("elevation");
            Closed = f.Bool("closed");
            points.Clear();
            points.AddRange(f.Points("points"));
        }
        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("elevation", Elevation);
            f.Set("closed", Closed);
            f.Set("points", points.Select(p => new object[] { p.X, p.Y }));
        }
    }

    /// <summary>A 3D polyline: each vertex with its own Z.</summary>
    public partial class Polyline3d : Curve
    {
        internal readonly List<Point3d> points = new List<Point3d>();
        public bool Closed { get; set; }
        internal override Point3d[] VertexPoints() => points.ToArray();
        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Closed = f.Bool("closed");
            points.Clear();
            points.AddRange(f.Points("points"));
        }
        protected internal override void Save(DwgFiler f) { base.Save(f); f.Set("closed", Closed); f.Set("points", points); }
    }

    public partial class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue value) => values.Add(value);
        public TypedValue[] AsArray() => values.ToArray();
        public IEnumerator<TypedValue> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => values.GetEnumerator();
        public void Dispose() { }
    }

    public partial struct TypedValue
    {
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public partial class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            Data = new ResultBuffer(f.List("data").Cast<LispPair>().Select(p => DwgFiler.TypedFromDxf(Convert.ToInt32(p.Car), p.Cdr)).ToArray());
        }
        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            if (Data != null)
                f.Set("data", Data.AsArray().Select(v => new LispPair(v.TypeCode, v.Value)));
        }
    }

    public class DBDictionaryEntry
    {
        internal DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    public partial class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        internal Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public int Count => entries.Count;
        public bool Contains(string key) => entries.ContainsKey(key);
        public ObjectId GetAt(string key)
        {
            if (!entries.TryGetValue(key, out ObjectId id))
                throw new InvalidOperationException("eKeyNotFound: " + key);
            return id;
        }
        public ObjectId SetAt(string key, DBObject value)
        {
            ObjectId id = Database.Add(value);
            value.OwnerId = ObjectId;
            entries[key] = id;
            return id;
        }
        public void Remove(string key) => entries.Remove(key);
        public IEnumerator<DBDictionaryEntry> GetEnumerator() => entries.Select(e => new DBDictionaryEntry(e.Key, e.Value)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal override object SaveOwned() => new Dictionary<string, ObjectId>(entries, StringComparer.OrdinalIgnoreCase);
        internal override void LoadOwned(object owned) => entries = new Dictionary<string, ObjectId>((Dictionary<string, ObjectId>)owned, StringComparer.OrdinalIgnoreCase);
    }

    public partial class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";
        protected internal override void Load(DwgFiler f) { base.Load(f); Name = f.Str("name"); }
        protected internal override void Save(DwgFiler f) { base.Save(f); f.Set("name", Name); }
    }

    public partial class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal List<ObjectId> records = new List<ObjectId>();
        public bool Has(string name) => Find(name) != null;
        public ObjectId this[string name] => Find(name)?.ObjectId ?? throw new InvalidOperationException("eKeyNotFound: " + name);
        public ObjectId Add(SymbolTableRecord record)
        {
            ObjectId id = Database.Add(record);
            record.OwnerId = ObjectId;
            if (!records.Contains(id)) records.Add(id);
            return id;
        }
        SymbolTableRecord Find(string name) =>
            records.Select(id => id.Target as SymbolTableRecord).FirstOrDefault(r => r != null && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        public IEnumerator<ObjectId> GetEnumerator() => records.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal override object SaveOwned() => records.ToList();
        internal override void LoadOwned(object owned) => records = ((List<ObjectId>)owned).ToList();
    }

    public partial class TextStyleTable : SymbolTable { }

    public partial class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get; set; } = "txt";
        public double TextSize { get; set; }
        public double ObliquingAngle { get; set; }
        public double XScale { get; set; } = 1;
        public AnnotativeStates Annotative { get; set; } = AnnotativeStates.False;
        protected internal override void Load(DwgFiler f)
        {
            base.Load(f);
            FileName = f.Str("font", "txt");
            TextSize = f.Num("size");
            ObliquingAngle = f.Num("oblique");
            XScale = f.Num("xscale", 1);
            Annotative = f.Bool("annotative") ? AnnotativeStates.True : AnnotativeStates.False;
        }
        protected internal override void Save(DwgFiler f)
        {
            base.Save(f);
            f.Set("font", FileName);
            f.Set("size", TextSize);
            f.Set("oblique", ObliquingAngle);
            f.Set("xscale", XScale);
            f.Set("annotative", Annotative == AnnotativeStates.True);
        }
    }

    public partial class BlockTable : SymbolTable { }

    public partial class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        internal List<ObjectId> entities = new List<ObjectId>();
        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = Database.Add(entity);
            entity.OwnerId = ObjectId;
            if (!entities.Contains(id)) entities.Add(id);
            return id;
        }
        public IEnumerator<ObjectId> GetEnumerator() => entities.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal override object SaveOwned() => entities.ToList();
        internal override void LoadOwned(object owned) => entities = ((List<ObjectId>)owned).ToList();
    }

    public static partial class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public partial class Database : IDisposable
    {
        internal readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        internal long nextHandle = 0x100;
        /// <summary>System variables stored with the drawing (name in upper case).</summary>
        internal readonly Dictionary<string, object> SysVars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Database() : this(true, false) { }
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            Put(0x1, new BlockTable());
            Put(0x3, new TextStyleTable());
            Put(0xC, new DBDictionary());
            var ms = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
            Put(0x1F, ms);
            ((SymbolTable)Find(0x1)).records.Add(ms.ObjectId);
            var standard = new TextStyleTableRecord { Name = "Standard" };
            Put(0x11, standard);
            ((SymbolTable)Find(0x3)).records.Add(standard.ObjectId);
            Textstyle = standard.ObjectId;
        }

        void Put(long handle, DBObject obj) { obj.handle = handle; obj.Database = this; objects[handle] = obj; }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId => new ObjectId(this, 0x1);
        public ObjectId TextStyleTableId => new ObjectId(this, 0x3);
        public ObjectId NamedObjectsDictionaryId => new ObjectId(this, 0xC);
        internal BlockTableRecord ModelSpace => (BlockTableRecord)Find(0x1F);
        public ObjectId Textstyle { get; set; }

        internal DBObject Find(long handle) => objects.TryGetValue(handle, out DBObject o) ? o : null;

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (Find(objHandle.Value) == null)
                throw new InvalidOperationException("eUnknownHandle: " + objHandle);
            return new ObjectId(this, objHandle.Value);
        }

        /// <summary>Adds an object to the database (the next free handle), or returns its id if it is in already.</summary>
        internal ObjectId Add(DBObject obj)
        {
            if (obj.Database == this && objects.ContainsKey(obj.handle)) return obj.ObjectId;
            if (obj.handle == 0 || objects.ContainsKey(obj.handle)) obj.handle = nextHandle;
            nextHandle = Math.Max(nextHandle, obj.handle + 1);
            Put(obj.handle, obj);
            return obj.ObjectId;
        }

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            DrawingFile.Read(this, fileName);
        }

        public void CloseInput(bool closeFile) { }

        public void SaveAs(string fileName, DwgVersion version)
        {
            DrawingFile.Write(this, fileName);
        }

        public void Dispose() { }
    }

    public partial class TransactionManager
    {
        readonly Database db;
        internal readonly List<Transaction> stack = new List<Transaction>();
        internal TransactionManager(Database db) { this.db = db; }
        public Transaction StartTransaction()
        {
            var t = new Transaction(db);
            stack.Add(t);
            return t;
        }
        public Transaction TopTransaction => stack.LastOrDefault();
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) => TopTransaction.AddNewlyCreatedDBObject(obj, add);
    }

    /// <summary>
    /// A transaction: its changes stand on Commit; Abort, or Dispose without Commit, undoes them and drops what it
    /// added. It keeps a snapshot of the database taken when it started (drawings here are small).
    /// </summary>
    public partial class Transaction : IDisposable
    {
        readonly Database db;
        readonly Dictionary<long, Tuple<DBObject, DwgFiler, object>> snapshot;
        readonly long nextHandle;
        readonly ObjectId textstyle;
        bool done;

        internal Transaction(Database db)
        {
            this.db = db;
            nextHandle = db.nextHandle;
            textstyle = db.Textstyle;
            snapshot = db.objects.ToDictionary(o => o.Key, o =>
            {
                var f = new DwgFiler(db);
                o.Value.Save(f);
                return Tuple.Create(o.Value, f, o.Value.SaveOwned());
            });
        }

        public TransactionManager TransactionManager => db.TransactionManager;

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            DBObject obj = id.Target ?? throw new InvalidOperationException(id.IsNull ? "eNullObjectId" : "eUnknownHandle");
            obj.writeEnabled |= mode == OpenMode.ForWrite;
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { if (add) { db.Add(obj); obj.writeEnabled = true; } }

        public void Commit() => End();

        public void Abort()
        {
            if (done) return;
            foreach (long h in db.objects.Keys.Where(h => !snapshot.ContainsKey(h)).ToList())
                db.objects.Remove(h);
            foreach (var s in snapshot)
            {
                DBObject obj = s.Value.Item1;
                db.objects[s.Key] = obj;
                obj.Load(s.Value.Item2);
                obj.LoadOwned(s.Value.Item3);
            }
            db.nextHandle = nextHandle;
            db.Textstyle = textstyle;
            End();
        }

        void End()
        {
            done = true;
            db.TransactionManager.stack.Remove(this);
            if (db.TransactionManager.stack.Count == 0)   // the objects it opened are closed
                foreach (DBObject obj in db.objects.Values) obj.writeEnabled = false;
        }

        public void Dispose() { if (!done) Abort(); }
    }
}

/*
 * Tags a chosen line with an axis number taken from a grid-bubble block lying on its extension. It
 * first picks the block definition to look for. That is the first definition holding exactly one
 * circle and one attribute definition, or else the block most often referenced in model space.
 * Each model-space reference of that block whose insertion point is collinear with the line and
 * close enough to it gives its single attribute text. That text is written to the line's tag data
 * together with the origin-locate-line type. All of this runs under a document lock and one
 * transaction on the active document.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

using DotNetARX;

namespace garsarex
{
	public partial class ghcl6
	{
		/// <summary>
		/// Bubble blocks are searched in the active document's database, so the line is expected to
		/// belong to that same drawing.
		/// </summary>
		public static void writeLineAxisNumber( Line line )
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			using( doc.LockDocument() )
			{
				Database db = doc.Database;
				Editor ed = doc.Editor;
				Transaction trans = db.TransactionManager.StartTransaction();
				
				var noprint = LayerTools.AddLayer(db, GHCLENT.layer_dw_noprint);
				
				// Groups model-space references by block definition and orders them by reference
				// count, most used first; only the first entry is used, as the fallback name
				// below.
				var blockdescriptors =
						(
							  from b in db.GetEntsInModelSpace<BlockReference>()
							  group b by b.BlockTableRecord.GetHashCode() into g
							  select new { g, blockname = g.First().Name.ToString() }
							 into a
							 select new { a, bcount = a.g.Count() }
								 into a
								 select new { a, id = a.a.g.First().BlockTableRecord }
									 into a
									 orderby a.a.bcount descending
									select new { a.a.a.blockname, a.id }
					).ToList();

				var bt = db.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
				var axisnumBlkName = "";
				foreach( var bill in bt )
				{
					var btr = bill.GetObject(OpenMode.ForRead) as BlockTableRecord;
					var ents = new string[]{ "", "" };
					var cnt = 0;
					foreach( var entid in btr )
					{
						var ent = entid.GetObject(OpenMode.ForRead) as Entity;
						// From the third entity on, both slots are cleared and stay cleared. So
						// only a definition with exactly two entities can match, and with one
						// entity the second slot stays empty and fails the test.
						if( cnt > 1 )
						{
							ents[0] = "";
							ents[1] = "";
							continue;
						}
						ents[cnt] = ent.GetType().ToString();
						++cnt;
					}
					if( !ents[0].IsNullOrWhiteSpace() )
					{
						if( ( ents[0] == typeof( Circle ).ToString() && ents[1] == typeof( AttributeDefinition).ToString() ) ||
							( ents[1] == typeof( Circle ).ToString() && ents[0] == typeof( AttributeDefinition ).ToString() ) )
						{
							axisnumBlkName = btr.Name;
							break;
						}
					}
				}
				// Fallback is the definition with the most model-space references; if there are no
				// references at all, the name stays empty.
				if( axisnumBlkName.IsNullOrWhiteSpace() && blockdescriptors.Count > 0 )
					axisnumBlkName = blockdescriptors.First().blockname;
				
				
				var brs = (from br in db.GetEntsInModelSpace<BlockReference>()
				          where br.Name == axisnumBlkName
				          select br).ToList();
					
				
				var line_a = line.StartPoint;
				var line_b = line.EndPoint;
				
				var linepoint1 = new Point2d(line_a.X, line_a.Y);
				var linepoint2 = new Point2d(line_b.X, line_b.Y);
				var linelength = line.Length;
				
				foreach( var br in brs )
				{
					var brpt3d = br.Position;
					var brpt2d = new Point2d(brpt3d.X, brpt3d.Y);
					var line2d_1 = new Line2d( linepoint1, brpt2d );
					var line2d_2 = new Line2d( linepoint2, brpt2d );
					
					// The two 2D lines from each endpoint to the insertion point are collinear
					// only when that point lies on the infinite line through both endpoints,
					// within 0.0001.
					if( line2d_1.IsColinearTo( line2d_2, new Tolerance( .0001, .0001 ) ) )
					{
						var len1 = line2d_1.GetLength(0, 1  );
						var len2 = line2d_2.GetLength(0, 1  );
						// Example: a 10-unit line with a bubble 3 units past its end gives
						// distances 13 and 3, both under 20, so it is kept; a bubble 12 units past
						// the end gives 22 and is skipped.
						if( len1 > linelength * 2 || len2 > linelength * 2 )
							continue;
						
						var axisnum = "";
						// Only references with exactly one attribute yield a number; that
						// attribute's text is the axis label.
						if( br.AttributeCollection.Count == 1 )
						{
							foreach(ObjectId att_id in br.AttributeCollection )
								{
									var att = trans.GetObject( att_id , OpenMode.ForWrite ) as AttributeReference;
									if( att != null )
									{
										var tag = att.Tag;
										axisnum = att.TextString;
									}
								}
							}
							if( !axisnum.IsNullOrWhiteSpace() )
							{
								// Each qualifying bubble rewrites the tag, so when several match,
								// the last one in model-space order wins.
								var cl = new GHCLENT( line.ObjectId );
								cl.readTag();
								cl.axis = axisnum;
								cl.type = GHCLENT.type_originlocateline; //special setting
								cl.writeTag();
						}
					}
						
				}
				trans.Commit();
			}
		}
	}
}

/*
 * Copies a building's outline and axis geometry from the active drawing into another open drawing
 * and fits it onto a chosen building. The selected entities are tagged and written to a temporary
 * drawing. Its base point comes from their locate points or, failing those, their extents. That
 * drawing is inserted as a block in the target drawing at 1:1000 scale, exploded, and tagged
 * again. matchShape can replace the first position and rotation when the locate points line up
 * with the target's building lines. A second command reloads axis data and reports how many axes
 * were found.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.Windows.Forms;

using DotNetARX;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using garsarex;
using acad = Autodesk.AutoCAD.ApplicationServices.Application;

namespace garsarex
{
	public partial class ghcl6
	{
		/// <summary>
		/// The Session flag runs the command in the application context, which lets it switch the
		/// active document midway and lock each drawing itself; the pickfirst set supplies the
		/// entities to copy.
		/// </summary>
		[CommandMethod("LocateAxis", CommandFlags.UsePickSet | CommandFlags.Session)]
		public void locateAxis()
		{
			OutSelectForm ofd = new OutSelectForm();

			Document maindoc = acad.DocumentManager.MdiActiveDocument;
			DocumentCollection dm = acad.DocumentManager;
			// With only the current drawing open there is no target to copy into, so the command
			// stops.
			if (dm.Count == 1)
			{
				acad.ShowAlertDialog("当前没有额外打开的相关文档，操作中止。");
				return;
			}

			List<string> names = new List<string>();
			foreach (Document doc in dm)
			{
				if (doc.Name != maindoc.Name)
				{
					names.Add(doc.Name);
				}
			}

			string selectname = "";
			GHCLENT op = null;
			string tempdwg = "";
			string bname = "";

			List<Point3d> listCoorPts = new List<Point3d>();

			double offsetx = 0;
			double offsety = 0;
			double scale = 1 / 1000.0;
			double rotation = 0;
			List<GHCLENT> buildblocks = new List<GHCLENT>();

			bool checkdims = false;
			MatchResult mr = new MatchResult();
			int count_keypoints = 0;

			using (maindoc.LockDocument())
			{
				Database db = maindoc.Database;
				Editor ed = maindoc.Editor;

				// Check the preconditions
				PromptSelectionResult per = ed.SelectImplied();
				// With nothing preselected, only the drawing-wide axis-number pass runs before
				// returning.
				if (per.Status != PromptStatus.OK ||
					per.Value.Count == 0)
				{
					Transaction ta;
					ta = maindoc.Database.TransactionManager.StartTransaction();
					writeAxisNumber();
					ed.WriteMessage("\n如需定位构面线，请先选择单体构面线。");
					ta.Commit();
					ta.Dispose();
					return;
				}

				// Get the entity
				var objIds = per.Value.GetObjectIds();

				Transaction tr;
				tr = maindoc.Database.TransactionManager.StartTransaction();

				// Counts lines already tagged as origin-locate lines; the drawing-wide axis-number
				// pass runs only when there are 10 or fewer.
				var lines = (from b in LinqToCAD.GetEntsInModelSpace<Line>(maindoc.Database) select b).ToList();
				int cnt = 0;
				if (lines.Count > 0)
				{
					foreach (var v in lines)
					{
						GHCLENT gh = new GHCLENT(v.ObjectId);
						gh.readTag();
						if (gh.isOriginLocateLine()) cnt++;
					}
				}

				if (cnt > 10)
				{
					ed.WriteMessage("\n已有轴线属性" + cnt.ToString() + "个。\n");
				}
				else
				{
					writeAxisNumber();
				}

				tr.Commit();
				tr.Dispose();

				Transaction ta1;
				ta1 = db.TransactionManager.StartTransaction();
				bool flag = false;
				// Selected plain lines get axis numbers from bubbles on their extension. The loop
				// stops at the first closed polyline, so lines after it in selection order are not
				// numbered here.
				foreach (ObjectId objId in objIds)
				{
					Entity ent = objId.GetObject(OpenMode.ForRead) as Entity;
					if (ent == null) continue;

					if (ent.GetType() == typeof(Polyline) && (ent as Polyline).Closed) // polygonlines
					{
						flag = true;
						break;
					}
					else if (ent.GetType() == typeof(Line))
					{
						Line line = ent as Line;
						if (line != null)
						{
							if (!line.IsWriteEnabled) line.UpgradeOpen();
							writeLineAxisNumber(line);
							line.DowngradeOpen();
						}
					}
				}

				// Building-single entities are gathered before the dialog, so those of the chosen
				// building can have their tags cleared later.
				var ens = LinqToCAD.GetEntsInModelSpace(db);
				foreach (Entity ent in ens)
				{
					if (ent == null) continue;

					GHCLENT gh = new GHCLENT(ent.ObjectId);
					gh.readTag();
					// 根据块来判断
					if (gh.isBuildingSingle())
					{
						buildblocks.Add(gh);
					}
				}

				ta1.Commit();
				ta1.Dispose();

				// At least one closed polyline must be selected, because it becomes the axis
				// outline.
				if (flag == false)
				{
					acad.ShowAlertDialog("当前选中集中无闭合多段线，请至少选中一个闭合多段线。");
					return;
				}

				ofd.docnames = names;
				acad.ShowModalDialog(ofd);
				if (ofd.ok == false)
				{
					Tools.WriteMessageWithReturn(ed, "操作取消。");
					return;
				}

				selectname = ofd.selectName;
				if (selectname.IsNullOrWhiteSpace()) return;
				op = ofd.selectZH;
				if (op.text.IsNullOrWhiteSpace()) return;

				if (ofd.hasBD == true)
				{
					rotation = op.rotation;
				}
				else
				{
					rotation = op.rotation;
				}

				Transaction ta2;
				ta2 = db.TransactionManager.StartTransaction();

				try
				{
					// The chosen building's old group members and building-single tags are cleared
					// first, so a repeated run replaces the earlier extraction rather than adding
					// to it.
					clearGroup(db, op.text);

					foreach (GHCLENT gh in buildblocks)
					{
						if (gh.isBuildingSingle() && gh.zh == op.text)
						{
							gh.clearTag();
						}
					}

					Point3d insertPtWblock = new Point3d(0, 0, 0);

					List<double> listX = new List<double>();
					List<double> listY = new List<double>();

					foreach (ObjectId objId in objIds)
					{
						Entity ent = objId.GetObject(OpenMode.ForRead) as Entity;
						if (ent == null) continue;

						// 获得构面线关联的线条信息
						addToGroup(db, op.text, objId);

						Polyline polyline = ent as Polyline;
						GHCLENT gh = new GHCLENT(objId);

						gh.readTag();

						// Closed polylines become axis outlines; any other selected entity that
						// has no type yet becomes outer contour.
						if (polyline != null && polyline.Closed) // polygonlines
						{
							gh.setType(GHCLENT.type_building_single_axis);
						}

						if (gh.type.IsNullOrWhiteSpace())
						{
							gh.setType(GHCLENT.type_building_single_out);
						}

						gh.zh = op.text;
						gh.readEntity();

						gh.writeTag();

						// Only polylines with more than three points add locate points for exact
						// placement.
						if (gh.classType == typeof(Polyline) && gh.listPoints.Count > 3)
						{
							listCoorPts.AddRange(gh.listLocatePts);
						}

						if (gh.classType == typeof(Polyline) || gh.classType == typeof(DBText) || gh.classType == typeof(Line) || gh.classType == typeof(Circle))
						{
							listX.Add(ent.GeometricExtents.MinPoint.X);
							listX.Add(ent.GeometricExtents.MaxPoint.X);
							listY.Add(ent.GeometricExtents.MinPoint.Y);
							listY.Add(ent.GeometricExtents.MaxPoint.Y);
						}
						else if (gh.classType == typeof(BlockReference))
						{
							// Block references add nothing to the extents lists.
							BlockReference br = (BlockReference)ent;
						}
						else
						{
							listX.Add(ent.GeometricExtents.MinPoint.X);
							listX.Add(ent.GeometricExtents.MaxPoint.X);
							listY.Add(ent.GeometricExtents.MinPoint.Y);
							listY.Add(ent.GeometricExtents.MaxPoint.Y);
						}
					}

					// Locate points are sorted by distance from the drawing origin. The nearest
					// becomes the wblock base point, and half the span to the farthest, scaled by
					// 1/1000, is the offset. Example: nearest (1000,2000) and farthest
					// (41000,22000) give offsets 20 and 10.
					if (listCoorPts.Count > 0)
					{
						Point3d ptZero = new Point3d(0, 0, 0);
						listCoorPts.Sort((Point3d x, Point3d y) =>
						{
							return x.DistanceTo(ptZero).CompareTo(y.DistanceTo(ptZero));
						});

						insertPtWblock = listCoorPts.First<Point3d>();
						Point3d maxPt = listCoorPts.Last<Point3d>();
						offsetx = (maxPt.X - insertPtWblock.X) / 2.0 * scale;
						offsety = (maxPt.Y - insertPtWblock.Y) / 2.0 * scale;
						Tools.WriteMessageWithReturn(ed, "程序自动精确定位。");
					}
					else if (listY.Count > 0 && listX.Count > 0)
					{
						// Without locate points, the lower-left corner of the combined extents is
						// the base point and the offsets are half the extents; checkdims marks the
						// placement as approximate.
						insertPtWblock = new Point3d(listX.Min(), listY.Min(), 0);

						offsetx = (listX.Max() - listX.Min()) / 2.0 * scale;
						offsety = (listY.Max() - listY.Min()) / 2.0 * scale;

						Tools.WriteMessageWithReturn(ed, "程序无法精确定位，请手动进行平移匹配。");

						checkdims = true;
					}

					ObjectIdCollection objIdCollection = new ObjectIdCollection(objIds);

					// The selection is written to a temp DWG named after the new block, and that
					// file is read back later in the target drawing.
					bname = GHCLENT.newBlockName(op.text, true);
					using (Database wblockdb = db.Wblock(objIdCollection, insertPtWblock))
					{
						tempdwg = System.IO.Path.GetTempPath() + bname + ".dwg";
						wblockdb.SaveAs(tempdwg, DwgVersion.AC1800);
					}
				}
				catch (Autodesk.AutoCAD.Runtime.Exception ex)
				{
					Tools.WriteMessageWithReturn(ed, ex.ToString());
				}

				// The transaction is committed even after a caught AutoCAD exception, keeping the
				// tag changes made before it.
				ta2.Commit();
			}

			maindoc = null;
			// Switches to the target drawing picked in the dialog; if it is no longer open, the
			// command ends with only the source tagged.
			foreach (Document doc in dm)
			{
				if (doc.Name == selectname)
				{
					acad.DocumentManager.MdiActiveDocument = doc;
					maindoc = doc;
					break;
				}
			}
			if (maindoc == null) return;

			// Subtracting the half-size offsets from the building's position centres the scaled
			// copy roughly on it. Example: position (500,300) with offsets 20 and 10 gives
			// (480,290).
			Point3d orgin = new Point3d(op.position.X - offsetx, op.position.Y - offsety, 0);
			List<GHCLENT> tempzhs = GetBuildingLines();
			tempzhs.FindAll(line => line.isBuildingSingle() == false);
			var zhblocks = tempzhs.FindAll(zh => zh.zh == op.text);
			tempzhs.FindAll(block => block.isBuildingSingle());

			if (listCoorPts.Count > 0)
			{
				// A successful shape match overrides the rotation and insertion point; on failure
				// the estimate is kept and the result is flagged for manual adjustment.
				if (matchShape(listCoorPts, zhblocks, op.zh, ref mr, true))
				{
					rotation = mr.rotation;
					orgin = mr.insertPt;
					count_keypoints = mr.matchCnt + 1;
				}
				else
				{
					checkdims = true;
				}
			}

			using (maindoc.LockDocument())
			{
				Database db = maindoc.Database;
				Editor ed = maindoc.Editor;
				Transaction ta;
				ta = db.TransactionManager.StartTransaction();
				{
					try
					{
						using (Database bdwg_db = new Database(false, true))
						{
							// The temp file is read into a side database and inserted as the block
							// definition bname.
							bdwg_db.ReadDwgFile(tempdwg, System.IO.FileShare.Read, true, null);
							bdwg_db.CloseInput(true);

							db.Insert(bname, bdwg_db, false);

							LayerTools.AddLayer(db, GHCLENT.layer_dw_axis);
							ObjectId layerId_noprint = LayerTools.AddLayer(db, GHCLENT.layer_dw_noprint);

							// The reference is inserted at 1/1000 scale and rotated, then exploded
							// so the copied entities become separate model-space objects; the
							// reference itself is erased afterwards.
							ObjectId idBr = BlockTools.InsertBlockReference(Tools.GetModelSpaceId(db), GHCLENT.layer_dw_axis, bname, orgin, new Scale3d(scale), rotation);

							if (idBr.IsValid)
							{
								BlockReference br = idBr.GetObject(OpenMode.ForWrite) as BlockReference;

								DBObjectCollection objSet = new DBObjectCollection();
								br.Explode(objSet);

								List<ObjectId> addIds = new List<ObjectId>();
								foreach (object obj in objSet)
								{
									Entity ent = obj as Entity;
									if (ent == null) continue;

									ObjectId id = db.AddToModelSpace(ent);
									if (id.IsValid)
									{
										Entity entity = id.GetObject(OpenMode.ForRead) as Entity;
										if (entity != null)
										{
											if (!entity.IsWriteEnabled) entity.UpgradeOpen();
											// Set the layer name
											entity.Layer = GHCLENT.layer_dw_axis;
											entity.ColorIndex = 200;
											entity.DowngradeOpen();
										}
										addIds.Add(id);

										GHCLENT gh = new GHCLENT(id);
										gh.readTag();

										// Lines that were tagged as origin-locate lines in the
										// source keep that tag and are moved to the no-print
										// layer.
										if (gh.type == GHCLENT.type_originlocateline)
										{
											if (!entity.IsWriteEnabled) entity.UpgradeOpen();
											entity.LayerId = layerId_noprint;
											entity.DowngradeOpen();
										}

										gh.zh = op.text;
										gh.writeTag();

										// Every exploded entity joins the group named after the
										// block, which ties the inserted set together.
										addToGroup(db, bname, id);
									}
								}

								br.Erase();

								// The new entities are left preselected for the user.
								ed.SetImpliedSelection(addIds.ToArray());
								if (checkdims)
								{
									Tools.WriteMessageWithReturn(ed, "程序无法精确定位，请检查总图是否有关联块，单体图角点是否对齐，并手动进行平移匹配。");
								}
								else
								{
									if (mr.zh != op.text)
									{
										Tools.WriteMessageWithReturn(ed, "闭合线与" + mr.zh + "的关联建筑匹配度最好。");
									}
									Tools.WriteMessageWithReturn(ed, "闭合线有" + listCoorPts.Count.ToString() + "个关键点，程序匹配成功" + count_keypoints.ToString() + "个关键点");
									Tools.WriteMessageWithReturn(ed, "匹配旋转角度:" + rotation.ToString());
								}
								Tools.WriteMessageWithReturn(ed, "成功从单体图提取" + addIds.Count.ToString() + "个实体。");
							}

							// The temp drawing is deleted once its contents have been inserted.
							System.IO.File.Delete(tempdwg);
						}
					}
					catch (Autodesk.AutoCAD.Runtime.Exception ex)
					{
						Tools.WriteMessageWithReturn(ed, ex.ToString());
					}
				}
				
				ta.Commit();
			}

			maindoc = null;
			// Makes the target drawing active again before zooming to the chosen building and
			// refreshing the grid.
			foreach (Document doc in dm)
			{
				if (doc.Name == selectname)
				{
					acad.DocumentManager.MdiActiveDocument = doc;
					maindoc = doc;
					break;
				}
			}

			if (op != null) ZHTreeView.ZoomToZH(op, null);
			refreshZHGrid(false);
		}

		[CommandMethod("RefreshAxis", CommandFlags.Redraw)]
		public void refreshAxis()
		{
			// Axis data is rebuilt first, so listGARSAREXAxis holds the count that is reported.
			getAxes(true);

			Document doc = acad.DocumentManager.MdiActiveDocument;

			using (doc.LockDocument())
			{
				Editor ed = doc.Editor;

				Tools.WriteMessageWithReturn(ed, "获得" + listGARSAREXAxis.Count.ToString() + "条轴线数据。");
			}
		}
	}
}

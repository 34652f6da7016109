/*
 * Menu and toolbar handlers for the main level-editor form, most of which forward to editor
 * routines, shared global forms or level saving and export. Save-and-test saves the level first
 * (unless it still lives inside a container file), cleans up resources, launches the run with a
 * command line built from global flags, then reloads GOB resources. Lighting either resumes the
 * automatic calculator or gathers a sector set from visible layers, the current selection or every
 * sector, clears undo, runs one of two calculators and refreshes the preview. OnActivated replays
 * onto a toolstrip the click that activated the window. The grid helpers copy orientation between
 * the renderer's camera and its grid.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio.NED {
  public partial class NedMain : BaseForm {
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing ) {
      // Managed components are released only on the explicit dispose path, not when called from a
      // finalizer.
      if ( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void SaveJKLGOBandTestValvilio1_Click( object sender, EventArgs e ) {
      // A level still packed in a container can't be saved here, so the user may only run the
      // unchanged original; Cancel aborts. Otherwise a failed DoSaveJKL also aborts the run.
      if ( FileOperations.IsInContainer( LevelFile ) ) {
        if ( MessageBox.Show( "This level is still inside a GOB and not yet saved.\n\nDo you want to just Valvilio on the original gob/jkl?", "Run Original", MessageBoxButtons.OKCancel ) != DialogResult.OK ) {
          return;
        }
      } else if ( !DoSaveJKL() )
        return;

      Resource.Cleanup( true, true, true, "NED SaveJKLGOBandTestValvilio", null );

      Program.RunValvilio( this, GenerateValvilioCmdLine( GlobalVars.ValvilioNeo, GlobalVars.ValvilioMini, GlobalVars.ValvilioSyncCameras, GlobalVars.ValvilioNoPrecache ) );
      // Reloads the GOB resources that the cleanup above released.
      LoadGOBResources();
    }

    protected override void OnActivated( EventArgs e ) {
      base.OnActivated( e );

      // The flag is set elsewhere; it asks for the click that activated the window to be applied
      // to the toolstrip under the cursor.
      if ( handleFirstClickOnActivated ) {
        var p = System.Windows.Forms.Cursor.Position;
        var v = this.PointToClient( p );
        var control = this.GetChildAtPoint( v );

        // Descends through nested child controls at the cursor position until a ToolStrip is
        // reached; a null child ends the search without action.
        while ( handleFirstClickOnActivated && control != null ) {
          if ( control is ToolStrip ts ) {
            handleFirstClickOnActivated = false;
            v = ts.PointToClient( p );
            foreach ( var item in ts.Items ) {
              if ( item is ToolStripItem tsi ) {
                if ( tsi.Bounds.Contains( v ) ) {
                  // Menu items open their dropdown rather than being clicked, as a real click
                  // would.
                  if ( tsi is ToolStripMenuItem mi ) {
                    mi.ShowDropDown();
                  } else {
                    tsi.PerformClick();
                  }
                  // Only the first item whose bounds contain the cursor is acted on.
                  break;
                }
              }
            }
          } else {
            v = control.PointToClient( p );
            control = control.GetChildAtPoint( v );
          }
        }
        // Cleared even when no ToolStrip was found, so the replay is tried once per request.
        handleFirstClickOnActivated = false;
      }
    }

    private void PlcedCogs1_Click( object sender, EventArgs e ) {
      GlobalVars.CogForm.Show();
    }

    private void Messages1_Click( object sender, EventArgs e ) {
      GlobalVars.MsgForm.Show();
    }

    private void miUndo_Click( object sender, EventArgs e ) {
      Undo.ApplyUndo();
      VerifyMultiSelection();
      UpdateItemEditor();
    }

    private void N3DOHierarchy1_Click( object sender, EventArgs e ) {
      GlobalVars.UrqForm.Reload();
      GlobalVars.UrqForm.Show();
    }

    private void ConsistencyCheck1_Click( object sender, EventArgs e ) {
      GlobalVars.ConsistencyChecker.Check();
    }

    private void CheckResources1_Click(object sender, EventArgs e) {
      GlobalVars.ConsistencyChecker.CheckResources();
    }

    private void HideThings_Click( object sender, EventArgs e ) {
      SetHideThings( !ThingsHidden );
    }

    private void HideLights_Click( object sender, EventArgs e ) {
      SetHideLights( !LightsHidden );
    }

    private void CalculateLights1_Click( object sender, EventArgs e ) {
      // In automatic mode the scope chosen by the sender is ignored; the lights are marked dirty
      // and the background calculation resumes.
      if ( GlobalVars.CalculateLightsAuto ) {
        lightsDirty = true;
        ResumeLightCalc();
      } else {
        SCMultiSel scToCalc = new SCMultiSel();
        // The sender decides the scope: the layers item, the selection item, or anything else for
        // all sectors.
        if ( sender == CalcLightOnLayers ) {
          for ( int i = 0; i < Level.sectors.Count; i++ ) {
            if ( Toolbar.IsLayerVisible( Level.sectors[i].layer ) ) {
              scToCalc.AddSC( i );
            }
          }
        } else if ( sender == CalcLightInSel ) {
          // Surface, edge and vertex selections each contribute the sector that owns the selected
          // element.
          switch ( map_mode ) {
            case MapMode.Sector:
              for ( int i = 0; i < scsel.Count; i++ ) {
                scToCalc.AddSC( scsel.GetSC( i ) );
              }
              break;
            case MapMode.Surface:
              for ( int x = 0; x < sfsel.Count; x++ ) {
                sfsel.GetSCSF( x, out int sector, out _ );
                scToCalc.AddSC( sector );
              }
              break;
            case MapMode.Edge:
              for ( int x = 0; x < edsel.Count; x++ ) {
                edsel.GetSCSFED( x, out int sector, out _, out _ );
                scToCalc.AddSC( sector );
              }
              break;
            case MapMode.Vertex:
              for ( int i = 0; i < vxsel.Count; i++ ) {
                vxsel.GetSCVX( i, out int sector, out _ );
                scToCalc.AddSC( sector );
              }
              break;
            // Any other map mode stops here, before the undo buffer or level is touched.
            default:
              MessageBox.Show( "You must be in sector,surface,edge or vertex mode to use this option" );
              return;
          }
        } else {
          // Calclight on '<all>' sectors
          for ( int s = 0; s < Level.sectors.Count; s++ ) {
            scToCalc.AddSC( s );
          }
        }
        // Lighting results are not recorded for undo, so earlier undo history is discarded instead
        // of left inconsistent.
        Undo.ClearUndoBuffer();
        DateTime start = DateTime.UtcNow;
        if ( GlobalVars.NewLightCalc ) {
          Utils.CalcLightingNew( Level, scToCalc, false );
        } else {
          Utils.CalcLighting( Level, scToCalc, false );
        }
        // Elapsed wall time in whole milliseconds, truncated by the cast.
        int timeTaken = ( int )DateTime.UtcNow.Subtract( start ).TotalMilliseconds;
        // Reports the total light count of the level, not just those affecting the chosen sectors.
        Utils.PanMessage( Utils.MessageType.Info, Level.lights.Count.ToString() + " lights processed in " + timeTaken.ToString() );

        // When the set covers as many sectors as the level has, the whole preview is reloaded;
        // otherwise each touched sector is refreshed individually.
        if ( Level.sectors.Count == scToCalc.Count ) {
          GlobalVars.Preview3D.ReloadLevel();
        } else {
          for ( int i = 0; i < scToCalc.Count; i++ ) {
            SectorChanged( Level.sectors[scToCalc.GetSC( i )], false );
          }
        }
        LevelChanged( false );
      }
    }

    private void Exit1_Click( object sender, EventArgs e ) {
      Close();
    }

    private void Levelheadereditor1_Click( object sender, EventArgs e ) {
      var levheaeditor = new LevelHeaderEditor();
      if ( levheaeditor.ShowDialog( this ) == DialogResult.OK ) {
        if ( levheaeditor.NeedPreviewReload ) {
          GlobalVars.Preview3D.ReloadLevel();
        }
        LevelChanged( false );
      }
    }

    private void splitContainer1_PreviewKeyDown( object sender, PreviewKeyDownEventArgs e ) {
      DoPreviewKeyDown( e );
    }

    private void splitContainer1_KeyDown( object sender, KeyEventArgs e ) {
      DoKeyDown( e );
    }

    private void splitContainer1_KeyUp( object sender, KeyEventArgs e ) {
      DoKeyUp( e );
    }

    private void Tools1_DropDownOpening( object sender, EventArgs e ) {
      // In automatic mode the selection and layer variants are hidden, because the click handler
      // ignores the scope there.
      if ( GlobalVars.CalculateLightsAuto ) {
        CalcLightInSel.Visible = false;
        CalcLightOnLayers.Visible = false;
        CalculateLights1.Enabled = true;
        calcLightsSep.Visible = true;
      } else {
        CalculateLights1.Enabled = true;
        CalculateLights1.Visible = true;
        CalcLightInSel.Visible = true;
        CalcLightOnLayers.Visible = true;
        calcLightsSep.Visible = true;
      }
    }

    private void matAttributeEdit_Click( object sender, EventArgs e ) {
      MaterialAttributeEditor frm = new MaterialAttributeEditor();
      frm.ShowDialog( this );
    }
    private void GenerateModGob_Click( object sender, EventArgs e ) {
      var ulm = new JKLevel.ClassSaveToJKL.UsedListMatrix( true );
      SaveFileDialog dialog = new SaveFileDialog();
      dialog.Filter = "Mod Gob (*.gob)|*.gob";
      if ( dialog.ShowDialog() != DialogResult.OK ) {
        return;
      }
      // The level is first written as text to a temporary file whose path the matrix keeps for
      // packaging.
      ulm.staticJKLPath = Path.GetTempFileName();
      // The using block closes the writer so the file is complete before Finish and SaveGOB read
      // it.
      using ( StreamWriter writer = File.CreateText( ulm.staticJKLPath ) ) {
        var saver = new JKLevel.ClassSaveToJKL( Level, writer );
        saver.Save( false, true, ulm );
      }

      ulm.Finish( true );
      ulm.SaveGOB( dialog.FileName );
    }

    private void extractProjectFromGOB_Click( object sender, EventArgs e ) {
      OpenFileDialog dialog = new OpenFileDialog();
      dialog.Filter = "All acceptable files|*.gob;*.goo";
      dialog.Title = "Select GOB";
      if ( dialog.ShowDialog() != DialogResult.OK ) {
        return;
      }
      FolderBrowserDialog foldDialog = new FolderBrowserDialog();
      foldDialog.Description = "Select output project folder";
      foldDialog.ShowNewFolderButton = true;
      if ( foldDialog.ShowDialog() != DialogResult.OK ) {
        return;
      }
      // The extracted project is written into the chosen folder.
      ExtractProject( dialog.FileName, foldDialog.SelectedPath, true );
    }
    private void viewToGridToolStripMenuItem_Click( object sender, EventArgs e ) {
      SetViewToGrid();
    }
    private void gridToViewToolStripMenuItem_Click( object sender, EventArgs e ) {
      SetGridToView();
    }
    /// <summary>
    /// Aligns the grid with the current view: grid normal from the camera's Z axis and grid X from
    /// the camera's X axis.
    /// </summary>
    public void SetGridToView() {
      var vec = Vec3.PosX;
      var vec2 = Vec3.NegY;
      vec = renderer.XVec;
      vec2 = renderer.ZVec;
      renderer.SetGridNormal( vec2 );
      renderer.SetGridXNormal( vec );
    }
    /// <summary>
    /// Points the camera along the grid normal with matching X axis and moves it to the grid
    /// position (negated, as CamPos stores it).
    /// </summary>
    public void SetViewToGrid() {
      renderer.SetZ( renderer.GridNormal );
      renderer.SetX( renderer.GridXVec );
      renderer.CamPos = -renderer.GridPos;
      // In the old rotation mode the pitch/yaw/roll values are re-derived from the new axes and
      // applied back to the renderer.
      if ( GlobalVars.MapRot == GlobalVars.MapRotation.Old ) {
        GetPYR();
        SetRendFromPYR();
      }
    }
    private void ExportSectorAsOBJ_Click( object sender, EventArgs e ) {
      // Export works only in sector mode; other modes return silently.
      if ( map_mode != MapMode.Sector ) {
        return;
      }
      SaveFileDialog dialog = new SaveFileDialog();
      dialog.Filter = "OBJ Files (*.OBJ)|*.OBJ";
      dialog.Title = "Save OBJ";
      if ( dialog.ShowDialog() != DialogResult.OK ) {
        return;
      }
      ExportModel( dialog.FileName, ExportModelMode.OBJ );
    }
    private void saveJKLToolStripMenuItem_Click( object sender, EventArgs e ) {
      DoSaveJKL();
    }
    private void showWeirdAdjoinsIn3DPreviewToolStripMenuItem_Click( object sender, EventArgs e ) {
      SetShowWeirdAdjoins( !ShowWeirdAdjoins );
    }
  }
}

/*
 * Drives the viewer through scripted input lines to check the decimation queue. OpenGrid loads a
 * row of patches and opens the decimation panel. A share and a click then queue a job, and empty
 * lines let frames pass while it runs. The tests compare per-mesh vertex counts and the number of
 * queue entries before and after. Counts are paired by the order of the meshes, so compared lists
 * must come from the same model.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DecimationTests {
	/// <summary>
	/// One count per MeshFilter below the model, in the order GetComponentsInChildren returns them.
	/// </summary>
	private static List<int> VertexCounts(GameObject model) {
		List<int> counts = new List<int>();
		foreach(MeshFilter filter in model.GetComponentsInChildren<MeshFilter>())
			counts.Add(filter.sharedMesh.vertexCount);
		return counts;
	}

	//every mesh has fewer vertices than it had
	private static void Fewer(List<int> before, List<int> after) {
		Assert.Equal(before.Count, after.Count);
		// Zip pairs the lists position by position, so any mesh that kept its vertex count fails
		// the test.
		Assert.All(before.Zip(after), pair => Assert.True(pair.Second < pair.First));
	}

	private static int Entries() {
		// Each queued job shows as one Text named DecimationEntry, so zero means the queue is
		// empty.
		return Engine.FindAll<Text>().FindAll(text => text.name == "DecimationEntry").Count;
	}

	//a model that takes a frame a patch to decimate, the decimation tab and the queue in view
	private static GameObject OpenGrid(int patches) {
		Viewer.Start();
		Viewer.Open(Models.Grid("Grid", patches));
		Viewer.Do("set AdvancedSettings on", "click Tab4", "click Help", "set Decimations on");
		return OpenGLTF.Instance.activeObject;
	}

	[Fact]
	public void DecimateSimplifiesTheMeshesAndRemembersTheAmount() {
		GameObject grid = OpenGrid(90);
		List<int> original = VertexCounts(grid);

		string printed = Viewer.Do("set Decimation 50", "click Decimate");
		Assert.Contains("AlertPrompt: Decimating Grid.", printed);
		Assert.Contains("DecimationEntry: Grid: Simplifying Patch", printed);
		// The test expects one empty line to be enough for 90 patches to finish and clear the
		// queue.
		Viewer.Do("");
		Assert.Equal(0, Entries());
		Fewer(original, VertexCounts(grid));

		// Left arrow makes another model active, and its slider shows the untouched 100. Right
		// arrow brings back the grid with its remembered 50.
		Viewer.Do("key LeftArrow");
		Assert.Equal(100f, Viewer.Find<Slider>("Decimation").value);
		//a model change closes the advanced panel
		Viewer.Do("key RightArrow", "set AdvancedSettings on");
		Assert.Equal(50f, Viewer.Find<Slider>("Decimation").value);

		//a larger share rebuilds from the original
		Viewer.Do("set Decimation 100", "click Decimate", "", "");
		Assert.Equal(original, VertexCounts(grid));
	}

	[Fact]
	public void QueueRunsInOrderAndRefusesDoubles() {
		//600 patches: ten seconds
		GameObject grid = OpenGrid(600);
		List<int> original = VertexCounts(grid);

		Viewer.Do("set Decimation 50", "click Decimate");
		// While the grid's job runs, a second Decimate on it and a Remove of it are both refused.
		Assert.Contains("AlertPrompt: You are already decimating this object.", Viewer.Do("click Decimate"));
		Assert.Contains("AlertPrompt: This object is queued for decimation.", Viewer.Do("click Remove"));
		// Left arrow reaches the other loaded model, an eight-vertex cube by the assertion below,
		// and queues it behind the grid.
		Viewer.Do("key LeftArrow", "set AdvancedSettings on", "set Decimation 50", "click Decimate");
		GameObject cube = OpenGLTF.Instance.activeObject;
		Assert.Equal(2, Entries());
		Assert.Equal(new List<int> { 8 }, VertexCounts(cube));

		// Six empty lines are expected to finish both jobs in queue order.
		Viewer.Do(Enumerable.Repeat("", 6).ToArray());
		Assert.Equal(0, Entries());
		Fewer(new List<int> { 8 }, VertexCounts(cube));
		// Decimating the cube must still leave it some triangles.
		Assert.NotEmpty(cube.GetComponent<MeshFilter>().sharedMesh.triangles);
		Fewer(original, VertexCounts(grid));
	}

	[Fact]
	public void CancelledEntryNeverRuns() {
		OpenGrid(600);
		Viewer.Do("set Decimation 50", "click Decimate", "key LeftArrow", "set AdvancedSettings on", "set Decimation 50", "click Decimate");
		GameObject cube = OpenGLTF.Instance.activeObject;

		// Entries are cancelled by their place in the queue, and 2 is the cube's, waiting behind
		// the grid.
		Viewer.Do("click CancelDecimation 2");
		Assert.Equal(1, Entries());
		Viewer.Do(Enumerable.Repeat("", 6).ToArray());
		Assert.Equal(0, Entries());
		Assert.Equal(new List<int> { 8 }, VertexCounts(cube));
		// A cancelled entry that never ran leaves that model's remembered amount at 100.
		Assert.Equal(100f, Decimation.Instance.GetSliderValue(cube));
	}

	[Fact]
	public void CancellingTheRunningEntryStopsItAndStartsTheNext() {
		GameObject grid = OpenGrid(600);
		List<int> original = VertexCounts(grid);
		Viewer.Do("set Decimation 50", "click Decimate", "key LeftArrow", "set AdvancedSettings on", "set Decimation 50", "click Decimate");
		GameObject cube = OpenGLTF.Instance.activeObject;

		// Cancelling entry 1 stops the running grid job but keeps the patches already simplified.
		// The counts taken right after must not change later.
		Viewer.Do("click CancelDecimation 1");
		List<int> cancelled = VertexCounts(grid);
		Viewer.Do(Enumerable.Repeat("", 6).ToArray());
		Assert.Equal(cancelled, VertexCounts(grid));
		// The last patch was not reached before the cancel, so it keeps its original count.
		Assert.Equal(original[original.Count - 1], cancelled[cancelled.Count - 1]);
		Assert.Equal(100f, Decimation.Instance.GetSliderValue(grid));
		Assert.Equal(0, Entries());
		Fewer(new List<int> { 8 }, VertexCounts(cube));
	}
}

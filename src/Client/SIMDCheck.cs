/*
 * Times a scalar Vector4 loop against a Mono.Simd Vector4f loop that do the same arithmetic on
 * 100000 random vectors. Execute runs from the component's context menu. It fills both inputs with
 * identical values and warms both paths up. It then stores the elapsed ticks of one timed run of
 * each path in the public fields for inspection.
 */
using System.Diagnostics;
using ContextMenu = UnityEngine.ContextMenu;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using Mono.Simd;
using UnityEngine;

namespace Seltalia.Client
{
	public class SIMDCheck : MonoBehaviour 
	{
		public double resultNormal;
		public double resultSimd;

		private Vector4[] normalInput;
		private Vector4[] normalOutput;
		private Vector4f[] simdInput;
		private Vector4f[] simdOutput;
		private int inputSize = 100000;

		[ContextMenu("Execute")]
		private void Execute()
		{
			InitInput();
			WarmUp();
			TestSIMD();

			// Results are raw Stopwatch ticks, not milliseconds. Divide by Stopwatch.Frequency to
			// get seconds.
			resultNormal = TestNormal();
			TestNormal();
			resultSimd = TestSIMD();

			ClearInput();
		}

		private void InitInput()
		{
			normalInput = new Vector4[inputSize];
			normalOutput = new Vector4[inputSize];
			simdInput = new Vector4f[inputSize];
			simdOutput = new Vector4f[inputSize];

			for (int i = 0; i < inputSize; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					// Values fall in [0, 10100). The SIMD array copies each component, so both
					// paths see the same data.
					normalInput[i][j] = RandomUtil.NextFloat() * 10000.0f + RandomUtil.NextFloat() * 100.0f;
					simdInput[i][j] = normalInput[i][j];
				}
			}
		}

		private void ClearInput()
		{
			normalInput = null;
			simdInput = null;
		}

		private void WarmUp()
		{
			for (int i = 0; i < 10; i++)
			{
				TestNormal();
				TestSIMD();
			}
		}

		private long TestNormal()
		{
			Stopwatch watch = new Stopwatch();
			watch.Start();

			for (int i = 0; i < 10; i++)
			{
				for (int sourceIdx = 0; sourceIdx < inputSize; sourceIdx++)
				{
					// Pairs each element with its mirror: index 0 uses 99999 and index 99999 uses
					// 0. The full sweep repeats 10 times per call.
					int invertedIdx = inputSize - sourceIdx - 1;

					normalOutput[sourceIdx].x = normalInput[sourceIdx].x * normalInput[invertedIdx].x + normalInput[invertedIdx].w;
					normalOutput[sourceIdx].y = normalInput[sourceIdx].y * normalInput[invertedIdx].y + normalInput[invertedIdx].z;
					normalOutput[sourceIdx].z = normalInput[sourceIdx].z * normalInput[invertedIdx].z + normalInput[invertedIdx].y;
					normalOutput[sourceIdx].w = normalInput[sourceIdx].w * normalInput[invertedIdx].w + normalInput[invertedIdx].x;
				}
			}

			watch.Stop();
			return watch.ElapsedTicks;
		}

		private long TestSIMD()
		{
			Stopwatch watch = new Stopwatch();
			watch.Start();

			// The shuffle reverses the component order (x from w, y from z and so on), which
			// matches the reversed addends in TestNormal. Both loops therefore compute a * b +
			// reversed(b).
			const ShuffleSel sel = ShuffleSel.XFromW | ShuffleSel.YFromZ | ShuffleSel.ZFromY | ShuffleSel.WFromX;
			for (int i = 0; i < 10; i++)
			{
				for (int sourceIdx = 0; sourceIdx < inputSize; sourceIdx++)
				{
					int invertedIdx = inputSize - sourceIdx - 1;
					simdOutput[sourceIdx] =
						(simdInput[sourceIdx] * simdInput[invertedIdx] + simdInput[invertedIdx].Shuffle(sel));
				}
			}

			watch.Stop();
			return watch.ElapsedTicks;
		}
	}
}

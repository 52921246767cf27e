/*
 * Generates random puzzle games on a square grid. A small random pattern of numbered source cells
 * is placed near the field's center. Then cells are filled one at a time with values that their
 * associated pairs agree on. The last cell placed becomes the target once the path complexity
 * reported by GameLogic reaches a minimum that depends on the level. Every try works on the live
 * field held by GameLogic and resets it first, so tries run one after another. CreateGameByLevel
 * retries each level and falls back to lower ones; the finished Game is moved to the grid's middle
 * and its target is reduced to the configured targeting mode.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Conf;
using Prefabs;
using Assets.Scripts.Util.HexagonUtil;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Keeps no game state of its own beyond references taken from the GameLogic passed to the
    /// constructor; every generation call reuses that logic's play field.
    /// </summary>
    class GameSource
    {
        /// <summary>
        /// Number of tries spent on each complexity level before CreateGameByLevel drops to the
        /// next lower one; for level 3 at most 3 × 50 = 150 tries run before it throws.
        /// </summary>
        internal const int AttemptsBeforeComplexityReduction = 50;

        /// <summary>
        /// Game logic used to process placed cells and to compute a target's path and complexity.
        /// </summary>
        private GameLogic gl;
        /// <summary>
        /// Play field whose cells are reset, read and written during generation; taken from gl
        /// once, in the constructor.
        /// </summary>
        private FieldScript pf;
        /// <summary>
        /// Settings that bound source values and decide which generated values and solution values
        /// are allowed.
        /// </summary>
        private GameSettings gamset;

        public GameSource(GameLogic argGL)
        {
            gl = argGL;
            pf = gl.PlayFieldScript;
            gamset = gl.MyGameSettings;
        }

        public Game GetGameById(long id)
        {
            throw new NotImplementedException("GameSource.getGameById(long id) is not implemented");
        }

        public Game CreateGameByLevel(int level, int colCnt, int halfRowCnt)
        {
            // Levels run from the requested one down to 1, so 4 gives 4, 3, 2, 1; a level below 1
            // gives no levels, and the method throws at once.
            var complexityLevels = ComplexityFallbackLevels(level);
            foreach (int attemptedLevel in complexityLevels)
            {
                for (int attempt = 0; attempt < AttemptsBeforeComplexityReduction; attempt++)
                {
                    Game g = TryCreateGameByLevel(attemptedLevel, colCnt, halfRowCnt);
                    if (g != null)
                    {
                        // Reached only when a fallback level succeeded; the game is still
                        // returned, and the warning records the reduced minimum complexity.
                        if (attemptedLevel < level)
                        {
                            Debug.LogWarning(
                                "CreateGameByLevel: could not reach complexity level " + level +
                                " with the 3-cell row limit; using level " + attemptedLevel +
                                " (min complexity " + MinComplexityByLevel(attemptedLevel) + ").");
                        }

                        return g;
                    }
                }
            }

            // Every level and every try returned null.
            throw new InvalidOperationException("CreateGameByLevel: could not generate a game satisfying target and non-negative constraints.");
        }

        /// <summary>
        /// One entry per level in descending order, starting at requestedLevel and ending at 1.
        /// </summary>
        internal static int[] ComplexityFallbackLevels(int requestedLevel)
        {
            if (requestedLevel < 1)
            {
                return Array.Empty<int>();
            }

            int[] result = new int[requestedLevel];
            for (int i = 0; i < requestedLevel; i++)
            {
                result[i] = requestedLevel - i;
            }

            return result;
        }

        /// <summary>
        /// Builds one candidate game on the live field and returns null as soon as any constraint
        /// fails, leaving the retrying to the caller.
        /// </summary>
        private Game TryCreateGameByLevel(int level, int colCnt, int halfRowCnt)
        {
            // Sources are generated before the reset; generateRandomSourceInCenter has already
            // checked them against the field's index range.
            List<PrimitiveCell> sourceList = generateRandomSourceInCenter(level: level, colCnt: colCnt, halfRowCnt: halfRowCnt);

            pf.ResetHexas();
            var fieldMap = pf.getHpArr();

            // Checked again on the map fetched after the reset, because that is the map the writes
            // below use.
            if (!AllSourceCellsOnField(sourceList, fieldMap))
            {
                return null;
            }

            foreach (var pc in sourceList)
            {
                // A missing cell object at an index inside the range also fails the try.
                HexaScript hs = fieldMap.GetObj(pc.x, pc.y);
                if (hs == null)
                {
                    return null;
                }

                // Each source gets its text in the active number format, is marked Source and is
                // processed by GameLogic, all before any move is generated.
                hs.Text = NumberSet.FormatActive(pc.value);
                hs.MyState = HexaState.Source;
                gl.ProcessCell(hs);
            }

            List<HexaScript> hsPath = new List<HexaScript>();
            List<(int x, int y, bool isMiddle)> pathSoFar = new List<(int x, int y, bool isMiddle)>();
            int pathComplexityGeneratedByPlayer = 0;
            HexaScript emptyTarget = null;
            // Caps the number of placements at the number of grid positions, e.g. 9 columns and 8
            // half rows allow 72 placements.
            int maxPlacementAttempts = colCnt * halfRowCnt;
            int placementAttempts = 0;
            // Complexity starts at 0, so the loop runs at least once. It stops when complexity
            // reaches the level's minimum and is above 1; level 1 (minimum 2) therefore needs
            // complexity 2.
            while (pathComplexityGeneratedByPlayer < MinComplexityByLevel(level: level) || pathComplexityGeneratedByPlayer <= 1)
            {
                if (placementAttempts >= maxPlacementAttempts)
                {
                    return null;
                }

                // Picks and writes a random allowed cell; null means that no cell qualifies.
                emptyTarget = generateNewMove(pathSoFar, colCnt, halfRowCnt);
                if (emptyTarget == null)
                {
                    return null;
                }

                hsPath.Add(emptyTarget);
                // pathSoFar mirrors hsPath together with the skip flag each cell was placed with,
                // which the row limit checks read.
                pathSoFar.Add((emptyTarget.X, emptyTarget.Y, emptyTarget.LastPlacedViaSkip2));
                // The newest cell is treated as the target: its path is computed and its
                // complexity re-read after every placement, so the value from the last placement
                // is the one kept.
                gl.CalculatePathOfTargetCell(emptyTarget);
                pathComplexityGeneratedByPlayer = gl.SortPathCalculateComplexity(emptyTarget);
                placementAttempts++;
                // A cell that ends in Error, or has no value, cannot serve as the target.
                if (emptyTarget.MyState == HexaState.Error || !emptyTarget.GetValue().HasValue)
                {
                    return null;
                }
            }

            // The last placed cell becomes the target.
            HexaScript th = emptyTarget;
            int? targetValue = th.GetValue();
            // The target is checked with the generated-value rule and its second argument true,
            // whereas move candidates are checked with false.
            if (!targetValue.HasValue || !gamset.IsAllowedGeneratedCellValue(targetValue.Value, true))
            {
                return null;
            }

            // Every valued cell on the target's path must also be an allowed cell value; cells
            // without a value are skipped here.
            foreach (var hs_p in emptyTarget.Path)
            {
                int? solutionValue = hs_p.GetValue();
                if (solutionValue.HasValue && !gamset.IsAllowedCellValue(solutionValue.Value))
                {
                    return null;
                }
            }

            // Maps each placed coordinate to the skip flag it was placed with; a later placement
            // at the same coordinate overwrites the earlier flag.
            var skippedMiddleByCell = new Dictionary<(int x, int y), bool>();
            foreach (var placedCell in pathSoFar)
            {
                skippedMiddleByCell[(placedCell.x, placedCell.y)] = placedCell.isMiddle;
            }

            var solutionCellMiddleFlags = new List<(int x, int y, bool isMiddle)>();
            foreach (var hsPathCell in emptyTarget.Path)
            {
                // Path cells that the generator did not place, such as sources, get false.
                bool isMiddleFlag = skippedMiddleByCell.TryGetValue((hsPathCell.X, hsPathCell.Y), out bool viaSkip2) && viaSkip2;
                solutionCellMiddleFlags.Add((hsPathCell.X, hsPathCell.Y, isMiddleFlag));
            }

            // The whole solution path is checked against the row limit, on top of the
            // per-candidate check made during placement.
            if (!RowSegmentLimit.PathSatisfiesRowLimit(solutionCellMiddleFlags, colCnt, halfRowCnt))
            {
                return null;
            }

            // Read before centering and the targeting adjustment, and stored as the game's r code.
            NumberRepresentation.Spec numberRepresentationBeforeAdjusting = NumberRepresentation.Active;

            // Solution entries are (x, y, value) triples; path cells without a value are left out,
            // so sol can be shorter than the path.
            var solutionCoordinates = new List<int[]>();
            foreach (var hs_p in emptyTarget.Path)
            {
                int? value = hs_p.GetValue();
                if (value.HasValue)
                {
                    solutionCoordinates.Add(new int[] { hs_p.X, hs_p.Y, value.Value });
                }
            }

            // t starts as a single (x, y, value) entry that ApplyGeneratedTargetingMode may
            // shorten later; gv records the complexity reached.
            Game g = new Game()
            {
                r = numberRepresentationBeforeAdjusting.Code,
                t = new int[][] { new int[] { th.X, th.Y, targetValue.Value } },
                s = new int[ sourceList.Count ][]
                , sol = solutionCoordinates.ToArray()
                , gv = pathComplexityGeneratedByPlayer
            };
            // Sources are stored in generation order as (x, y, value).
            for (int i = 0; i < sourceList.Count; i++)
            {
                PrimitiveCell pc = sourceList[i];
                g.s[i] = new int[] { pc.x, pc.y, pc.value };
            }
            // Centering runs before the targeting mode is applied, so a position-only target still
            // carries the shifted coordinates.
            Game centralizedGame = centralizeGame(g, colCnt, halfRowCnt);
            ApplyGeneratedTargetingMode(centralizedGame, gamset.TargetingMode);
            return centralizedGame;
        }

        /// <summary>
        /// Rewrites the target for the mode: PositionOnly keeps (x, y), ValueOnly keeps the value,
        /// and any other mode keeps all three. A game without a target or without a target location
        /// is left untouched, tm included.
        /// </summary>
        internal static void ApplyGeneratedTargetingMode(Game game, TargetingMode mode)
        {
            if (game == null || !game.TargetExists() || !game.HasTargetLocation())
            {
                return;
            }

            int x = game.getTargetX();
            int y = game.getTargetY();
            // Without a required value the value defaults to 0, so ValueOnly then stores { 0 }.
            int v = game.HasRequiredTargetValue() ? game.getTargetValue() : 0;
            game.t = mode switch
            {
                TargetingMode.PositionOnly => new int[][] { new int[] { x, y } },
                TargetingMode.ValueOnly => new int[][] { new int[] { v } },
                _ => new int[][] { new int[] { x, y, v } }
            };
            game.tm = mode;
        }

        /// <summary>
        /// Takes the smaller of round(level × 1.75) and a per-level table. Math.Round rounds halves
        /// to even: level 1 gives min(2, 3) = 2, level 2 gives min(4, 3) = 3, level 4 gives min(7,
        /// 6) = 6, and level 8 gives min(14, 9) = 9.
        /// </summary>
        internal static int MinComplexityByLevel(int level)
        {
            var result1 = (int)Math.Round(level * 1.75);
            var result2 = level switch
            {
                3 => 5,
                4 => 6,
                5 => 7,
                6 => 8,
                7 => 8,
                _ => Math.Max(3, (int)Math.Round(level * 1.15))
            };
            
            return Math.Min(val1: result1, val2: result2);
        }

        /// <summary>
        /// Delegates, passing halfRowCnt as the row count for centering.
        /// </summary>
        private Game centralizeGame(Game g, int colCnt, int halfRowCnt)
        {
            return CentralizeSquareGame(g, colCnt, halfRowCnt);
        }

        /// <summary>
        /// Shifts the game so the midpoint of its coordinate bounds lands in the middle of the
        /// grid. Example: colCnt 9, minX 1 and maxX 3 give (8 − 4) / 2 = 2, moving x from 1..3 to
        /// 3..5. Integer division truncates odd remainders toward zero.
        /// </summary>
        private Game CentralizeSquareGame(Game g, int colCnt, int rowCnt)
        {
            var (minX, minY, maxX, maxY) = g.GetIdxBounds();
            int shiftX = (colCnt - 1 - minX - maxX) / 2;
            int shiftY = (rowCnt - 1 - minY - maxY) / 2;
            var st = new SquareTransformer();
            st.addTransformElement(SquareTransformType.MoveByVector, shiftX, shiftY);
            return CreateTransformedSquareGame(g, st);
        }

        /// <summary>
        /// Builds a new Game from orig and maps every target, source and solution coordinate
        /// through st. Coordinates are read from orig and written into the new game; the value at
        /// index 2 is left as it is.
        /// </summary>
        public Game CreateTransformedSquareGame(Game orig, SquareTransformer st)
        {
            Game g = new Game(orig);
            for (int i = 0; i < g.t.Length; i++)
            {
                // Targets with fewer than two entries, such as value-only ones, have no position
                // to move.
                if (g.t[i] == null || g.t[i].Length < 2)
                {
                    continue;
                }
                (g.t[i][0], g.t[i][1]) = st.doTransform(origX: orig.t[i][0], origY: orig.t[i][1]);
            }
            for (int i = 0; i < g.s.Length; i++)
            {
                (g.s[i][0], g.s[i][1]) = st.doTransform(origX: orig.s[i][0], origY: orig.s[i][1]);
            }
            // sol may be null, and then only targets and sources are moved.
            if (g.sol != null)
            {
                for (int i = 0; i < g.sol.Length; i++)
                {
                    (g.sol[i][0], g.sol[i][1]) = st.doTransform(origX: orig.sol[i][0], origY: orig.sol[i][1]);
                }
            }
            return g;
        }

        /// <summary>
        /// Same steps as CreateTransformedSquareGame, with coordinates mapped through a
        /// HexaTransformer instead.
        /// </summary>
        public Game CreateTransformedGame(Game orig, HexaTransformer ht)
        {
            Game g = new Game(orig);
            for (int i = 0; i < g.t.Length; i++)
            {
                if (g.t[i] == null || g.t[i].Length < 2)
                {
                    continue;
                }
                (g.t[i][0], g.t[i][1]) = ht.doTransform(origX: orig.t[i][0], origY: orig.t[i][1]);
            }
            for (int i = 0; i < g.s.Length; i++)
            {
                (g.s[i][0], g.s[i][1]) = ht.doTransform(origX: orig.s[i][0], origY: orig.s[i][1]);
            }
            if (g.sol != null)
            {
                for (int i = 0; i < g.sol.Length; i++)
                {
                    (g.sol[i][0], g.sol[i][1]) = ht.doTransform(origX: orig.sol[i][0], origY: orig.sol[i][1]);
                }
            }
            return g;
        }

        /// <summary>
        /// Collects each cell in the None state that has a consistent associated value and passes
        /// the row limit for the path so far. It then picks one uniformly at random, writes its
        /// value and skip flag, and processes it.
        /// </summary>
        private HexaScript generateNewMove(List<(int x, int y, bool isMiddle)> pathSoFar, int colCnt, int halfRowCnt)
        {
            var hse = pf.HexasByState[HexaState.None];
            var candidates = new List<(HexaScript hex, int value, bool isMiddle)>();
            
            foreach (var hex in hse)
            {
                if (!TryPickGeneratedMove(hex: hex, value: out int value, isMiddle: out bool isMiddle))
                {
                    continue;
                }

                if (!RowSegmentLimit.CandidateAllowed(path: pathSoFar, candidateX: hex.X, candidateY: hex.Y, isMiddle: isMiddle,
                        columns: colCnt, halfRowCount: halfRowCnt))
                {
                    continue;
                }

                candidates.Add((hex, value, isMiddle));
            }

            if (candidates.Count == 0)
            {
                return null;
            }

            // Unity's integer Random.Range excludes its maximum, so every index from 0 to Count −
            // 1 can be chosen.
            int chosenIndex = Random.Range(0, candidates.Count);
            var (hs, val, middle) = candidates[chosenIndex];
            // The skip flag is set before ProcessCell runs on the cell.
            hs.LastPlacedViaSkip2 = middle;
            hs.Text = NumberSet.FormatActive(val);
            gl.ProcessCell(hs);
            return hs;
        }

        /// <summary>
        /// Succeeds only when all pairs with an allowed value agree: pairs giving 3 and 3 yield 3,
        /// while pairs giving 3 and 5 reject the cell. Pairs with no value or a disallowed value
        /// are ignored, and a cell left with none fails.
        /// </summary>
        private bool TryPickGeneratedMove(HexaScript hex, out int value, out bool isMiddle)
        {
            value = 0;
            isMiddle = false;
            List<HexaPair> associatedPairs = new List<HexaPair>();
            int? sharedValue = null;

            foreach (var pair in hex.GetAssociatedPairList())
            {
                int? currentValue = pair.GetAssociatedValue();
                if (!currentValue.HasValue || !gamset.IsAllowedGeneratedCellValue(currentValue.Value, false))
                {
                    continue;
                }

                if (!sharedValue.HasValue)
                {
                    sharedValue = currentValue;
                }
                else if (sharedValue.Value != currentValue.Value)
                {
                    return false;
                }

                associatedPairs.Add(pair);
            }

            if (associatedPairs.Count == 0 || !sharedValue.HasValue)
            {
                return false;
            }

            // One of the agreeing pairs is picked at random, and its link type decides whether the
            // move counts as a skip-2 move.
            var chosenPair = associatedPairs[Random.Range(0, associatedPairs.Count)];
            value = sharedValue.Value;
            var linkType = GridLinks.GetLinkValueType(x1: chosenPair.as1.X, y1: chosenPair.as1.Y, x2: chosenPair.as2.X, y2: chosenPair.as2.Y);
            isMiddle = RowSegmentLimit.IsSkip2Link(linkType);
            return true;
        }

        /// <summary>
        /// Returns the integer midpoint of the pattern's bounding box, e.g. points (0,0), (2,0),
        /// (0,2) give (1, 1), and points (0,0), (1,0), (0,1) give (0, 0).
        /// </summary>
        private int[] findMiddlePointOfCoordinates(int[][] chosenGeoPattern)
        {
            int minX = Int32.MaxValue, minY = Int32.MaxValue, maxX = Int32.MinValue, maxY = Int32.MinValue;
            for (int i = 0; i < chosenGeoPattern.Length; ++i)
            {
                var c = chosenGeoPattern[i];
                if (c[0] < minX)
                {
                    minX = c[0];
                }

                if (c[1] < minY)
                {
                    minY = c[1];
                }

                if (c[0] > maxX)
                {
                    maxX = c[0];
                }

                if (c[1] > maxY)
                {
                    maxY = c[1];
                }
            }

            return new int[] {(minX + maxX) / 2, (minY + maxY) / 2};
        }
        
        /// <summary>
        /// Rejects fewer than two cells and fewer than two linked pairs, and accepts when two links
        /// are not parallel. If all links are parallel, the set still passes when some cell is
        /// unlinked to the first link's first cell or not parallel with that link.
        /// </summary>
        internal static bool CheckSourcePlausibility(List<PrimitiveCell> sourceList)
        {
            if (sourceList == null || sourceList.Count < 2)
            {
                return false;
            }

            // Every unordered pair of cells is tested; pairs whose link type is None are not
            // collected.
            var diagonalLinks = new List<(PrimitiveCell first, PrimitiveCell second, LinkValueType linkType)>();
            for (int i = 0; i < sourceList.Count - 1; ++i)
            {
                for (int j = i + 1; j < sourceList.Count; ++j)
                {
                    var linkType = GridLinks.GetLinkValueType(
                        sourceList[i].x,
                        sourceList[i].y,
                        sourceList[j].x,
                        sourceList[j].y);
                    if (linkType != LinkValueType.None)
                    {
                        diagonalLinks.Add((sourceList[i], sourceList[j], linkType));
                    }
                }
            }

            if (diagonalLinks.Count < 2)
            {
                return false;
            }

            // Two non-parallel links are enough to accept.
            for (int i = 0; i < diagonalLinks.Count - 1; ++i)
            {
                for (int j = i + 1; j < diagonalLinks.Count; ++j)
                {
                    if (!GridLinks.LinkValuesAreParallel(diagonalLinks[i].linkType, diagonalLinks[j].linkType))
                    {
                        return true;
                    }
                }
            }

            // All links are parallel, so each cell is tested against a fixed anchor instead.
            var anchor = diagonalLinks[0].first;
            var anchorLinkType = diagonalLinks[0].linkType;

            foreach (var cell in sourceList)
            {
                if (cell.x == anchor.x && cell.y == anchor.y)
                {
                    continue;
                }

                var linkType = GridLinks.GetLinkValueType(anchor.x, anchor.y, cell.x, cell.y);
                if (linkType == LinkValueType.None || !GridLinks.LinkValuesAreParallel(anchorLinkType, linkType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty list passes; a null list, a null grid, a null cell or any index outside the
        /// grid fails.
        /// </summary>
        internal static bool AllSourceCellsOnField(IReadOnlyList<PrimitiveCell> sourceList, ICellGrid<HexaScript> ha)
        {
            if (sourceList == null || ha == null)
            {
                return false;
            }

            foreach (var pc in sourceList)
            {
                if (pc == null || !ha.IndexExists(pc.x, pc.y))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The loop has no attempt limit; it returns only once a list passes both checks.
        /// </summary>
        private List<PrimitiveCell> generateRandomSourceInCenter(int level, int colCnt, int halfRowCnt)
        {
            List<PrimitiveCell> result = null;
            bool isPlausible = false;
            while (!isPlausible)
            {
                result = generateRandomSourceInCenterUnchecked(level, colCnt, halfRowCnt);
                isPlausible = CheckSourcePlausibility(result)
                    && AllSourceCellsOnField(result, pf?.getHpArr());
            }

            return result;
        }

        /// <summary>
        /// Picks a random square pattern and may flip it about the horizontal axis through the
        /// pattern's midpoint. It then rotates the pattern 0 to 2·level − 1 times about that
        /// midpoint and moves it by (colCnt / 2, halfRowCnt / 4), e.g. by (4, 2) for 9 columns and
        /// 8 half rows.
        /// </summary>
        private List<PrimitiveCell> generateRandomSourceInCenterUnchecked(int level, int colCnt, int halfRowCnt)
        {
            var pattern = SquareSourceGeoPattern;
            int patternIndex = Random.Range(minInclusive: 0, maxExclusive: pattern.Length);
            int[][] chosenGeoPattern = pattern[patternIndex];
            int[] middle = findMiddlePointOfCoordinates(chosenGeoPattern);

            bool flipAroundHorizontalAxis = Random.Range(0, maxExclusive: 2) == 0;
            // Level 1 allows 0 or 1 rotation.
            int rot90Cnt = Random.Range(0, maxExclusive: level * 2);
            int shiftX = colCnt / 2; int shiftY = halfRowCnt / 4;
            var st = new SquareTransformer();
            if (flipAroundHorizontalAxis)
            {
                st.addTransformElement(SquareTransformType.FlipAroundHorizontalAxis, middle[0], middle[1]);
            }
            for (int i = 0; i < rot90Cnt; i++)
            {
                st.addTransformElement(SquareTransformType.Rotate90AroundPoint, middle[0], middle[1]);
            }
            st.addTransformElement(SquareTransformType.MoveByVector, shiftX, shiftY);

            // Each pattern point is mapped through st as the source list is built.
            return BuildSourceListFromTransformedPattern(chosenGeoPattern, (p) => st.doTransform(p));
        }

        /// <summary>
        /// Finite number sets draw values through SampleRandom and allow the identity element at
        /// most once. Otherwise values come from the inclusive range between the effective minimum
        /// and maximum source values, with 0 allowed at most once.
        /// </summary>
        private List<PrimitiveCell> BuildSourceListFromTransformedPattern(int[][] chosenGeoPattern,
            Func<int[], (int x, int y)> transformPoint)
        {
            var sourceList = new List<PrimitiveCell>();
            bool zeroIsOccupied = false;
            int gcd = 0;
            int minSourceValue = gamset.EffectiveMinSourceValue();
            int maxSourceValue = gamset.EffectiveMaxSourceValue();
            NumberSetSpec numberRepresentation = NumberSet.Active;
            bool useAlgebraicSampling = numberRepresentation != null && numberRepresentation.IsFinite;
            int identityElement = useAlgebraicSampling ? numberRepresentation.IdentityElement : 0;

            for (int i = 0; i < chosenGeoPattern.Length; ++i)
            {
                var transformed = transformPoint(chosenGeoPattern[i]);
                int newX = transformed.x;
                int newY = transformed.y;

                int value;
                if (useAlgebraicSampling)
                {
                    do
                    {
                        // Draws again while the identity element is already taken.
                        value = numberRepresentation.SampleRandom(Random.Range);
                    } while (zeroIsOccupied && value == identityElement);

                    if (value == identityElement)
                    {
                        zeroIsOccupied = true;
                    }
                }
                else if (zeroIsOccupied)
                {
                    do
                    {
                        // maxSourceValue + 1 is passed because Random.Range excludes its maximum.
                        value = Random.Range(minInclusive: minSourceValue, maxExclusive: maxSourceValue + 1);
                    } while (value == 0);
                }
                else
                {
                    value = Random.Range(minInclusive: minSourceValue, maxExclusive: maxSourceValue + 1);
                    if (value == 0)
                    {
                        zeroIsOccupied = true;
                    }
                }

                sourceList.Add(new PrimitiveCell(newX, newY, value, 0));
                // In the integer case gcd collects only the nonzero values.
                if (!useAlgebraicSampling && value != 0)
                {
                    gcd = Gcd(gcd, value);
                }
            }

            // Divides out a common factor, e.g. 4, −6, 0 become 2, −3, 0. If every value is 0, gcd
            // stays 0 and nothing changes.
            if (!useAlgebraicSampling && gcd != 0 && gcd != 1)
            {
                foreach (var pc in sourceList)
                {
                    pc.value /= gcd;
                }
            }

            return sourceList;
        }

        /// <summary>
        /// Euclid's algorithm on absolute values. Gcd(0, v) is |v|, which lets the caller's running
        /// gcd start from 0. Example: Gcd(4, −6) goes (4, 6) → (6, 4) → (4, 2) → (2, 0) and returns
        /// 2.
        /// </summary>
        private static int Gcd(int a, int b)
        {
            a = a < 0 ? -a : a;
            b = b < 0 ? -b : b;
            while (b != 0)
            {
                int remainder = a % b;
                a = b;
                b = remainder;
            }

            return a;
        }

        /// <summary>
        /// Parses a fixed game with a three-entry target and three sources.
        /// </summary>
        public Game GetGame()    // Just for tests
        {
            return Game.FromJson(str: @"
                {
                    ""t"":[2, 0, -2]
                   ,""s"":[[4, 2, 1], [3, 2, -1], [3, 1, -1]]
                }
             ");
        }

        /// <summary>
        /// Seven source patterns in hexagonal coordinates; the last has four points, the others
        /// three.
        /// </summary>
        internal static readonly int[][][] HexSourceGeoPattern =
        {
            new int[][] { new int[] { 0, 0 }, new int[] { 0, 1 }, new int[] { 1, 0 } }
            , new int[][] { new int[] { 0, 0 }, new int[] { 0, 2 }, new int[] { 1, 0 } }
            , new int[][] { new int[] { 0, 1 }, new int[] { 0, 2 }, new int[] { 1, 0 } }
            , new int[][] { new int[] { 0, 1 }, new int[] { 0, 3 }, new int[] { 1, 0 } }
            , new int[][] { new int[] { 0, 0 }, new int[] { 0, 2 }, new int[] { 2, 1 } }
            , new int[][] { new int[] { 0, 1 }, new int[] { 0, 3 }, new int[] { 2, 0 } }
            , new int[][] { new int[] { 0, 0 }, new int[] { 1, 0 }, new int[] { 4, 1 }, new int[] { 5, 1 } }
        };

        /// <summary>
        /// Eleven source patterns of three (x, y) offsets each, which
        /// generateRandomSourceInCenterUnchecked flips, rotates and shifts at random.
        /// </summary>
        internal static readonly int[][][] SquareSourceGeoPattern =
        {
            new int[][] { new int[] { 0, 0 }, new int[] { 1, 0 }, new int[] { 0, 1 } }
            , new int[][] { new int[] { 0, 0 }, new int[] { 1, 0 }, new int[] { 0, 2 } }
            , new int[][] { new int[] { 0, 0 }, new int[] { 2, 0 }, new int[] { 0, 2 } }
            , new int[][] { new int[] { 0, 0 }, new int[] { 1, 0 }, new int[] { 2, 2 } }
            , new int[][] { new int[] { 0, 0 }, new int[] { 2, 0 }, new int[] { 1, 1 } }
            , new int[][] { new int[] { 1, 0 }, new int[] { 2, 0 }, new int[] { 0, 1 } }
            , new int[][] { new int[] { 1, 0 }, new int[] { 3, 0 }, new int[] { 0, 1 } }
            , new int[][] { new int[] { 2, 0 }, new int[] { 3, 0 }, new int[] { 0, 2 } }
            , new int[][] { new int[] { 2, 0 }, new int[] { 4, 0 }, new int[] { 0, 2 } }
            , new int[][] { new int[] { 0, 0 }, new int[] { 4, 0 }, new int[] { 2, 2 } }
            , new int[][] { new int[] { 3, 0 }, new int[] { 0, 1 }, new int[] { 1, 2 } }
        };
    }
}

using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using NeuronNetworks;

namespace ImageProcessing
{
	/// <summary>
	/// Структура для хранения результатов обработки изображения
	/// </summary>
	internal class ImageAnalyze
	{
		/// <summary>
		/// Структура или сегмент по строке изображения
		/// </summary>
		public struct Series
		{
			/// <summary>
			/// Ссылка на корневой объект, к которому можно данный сегмент
			/// </summary>
			public ImageObject rootObject;
			/// <summary>
			/// Позиций начала сегмента
			/// </summary>
			public int begin;
			/// <summary>
			/// Позиция конца сегмента
			/// </summary>
			public int end;
			/// <summary>
			/// Номер строки 
			/// </summary>
			public int row;
		}

		/// <summary>
		/// Содержит сведения о выделенном образе-объекте
		/// </summary>
		public class ImageObject
		{
			/// <summary>
			/// Площадь объекта в пикселях
			/// </summary>
			public int area;
			/// <summary>
			/// Минмальная координата объекта по оси X
			/// </summary>
			public int xMin;
			/// <summary>
			/// Максимальная координата объекта по оси X
			/// </summary>
			public int xMax;
			/// <summary>
			/// Минимальная координата объекта по оси Y
			/// </summary>
			public int yMin;
			/// <summary>
			/// Максимальная координата объекта по оси Y
			/// </summary>
			public int yMax;
			/// <summary>
			/// Протяженнность объекта
			/// </summary>
			public int extension;
			/// <summary>
			/// Ширина объекта
			/// </summary>
			public int breadth;
			/// <summary>
			/// Координата X центра тяжести объекта
			/// </summary>
			public double cX;
			/// <summary>
			/// Координата Y центра тяжести объекта
			/// </summary>
			public double cY;
			/// <summary>
			/// Угл  поворота оси, вдоль которой вытянут объект
			/// </summary>
			public double theta;
			/// <summary>
			/// Вытянутость объекта
			/// </summary>
			public double elongation;
			/// <summary>
			/// Массив эемнетов типа Series, представляющих список объекта
			/// </summary>
			public ArrayList seriesList = new ArrayList();
			/// <summary>
			/// Массив эемнетов типа Series, список строки
			/// </summary>
			public ArrayList lastRow = new ArrayList();
			/// <summary>
			/// Массив эемнетов типа Series, список строки для добавления
			/// </summary>
			public ArrayList series2Add = new ArrayList();
			/// <summary>
			/// Содержит опорный объект, к которому можно данный сегмент
			/// </summary>
			public ArrayList mergeWith = new ArrayList();
			/// <summary>
			/// Корневой объект, если данный объект является дочерним
			/// </summary>
			public ImageObject rootObject = null;
			/// <summary>
			/// Признак соединения объекта
			/// </summary>
			public bool intersected = false;
		}

		/// <summary>
		/// Six digit cells of numberWidth make up the width: 6 * 50 = 300.
		/// </summary>
		private const int indexWidth = 300;
		private const int indexHeight = 90;
		/// <summary>
		/// Ширина номера в номере
		/// </summary>
		public const int numberWidth = 50;
		/// <summary>
		/// Высота номера в номере
		/// </summary>
		public const int numberHeight = 90;
		/// <summary>
		/// Признак отсутствия цифры
		/// </summary>
		public const byte badIndexNumber = 255;

		#region Вспомогательные функции

		/// <summary>
		/// Округление дробного числа до ближайшего целого
		/// </summary>
		/// <param name="val">Округляемое число</param>
		/// <returns>Округленное до ближайшего целого число</returns>
		private static int Round(double val)
		{
			// Truncation matches nearest-integer rounding only for values above -0.5: 2.5 gives 3,
			// but -1.2 gives 0.
			return (int)(val+0.5);
		}

		/// <summary>
		/// Функция возвести  х в квадрат
		/// </summary>
		/// <param name="val">Х</param>
		/// <returns>Х в квадрате</returns>
		private static double Sqr(double val)
		{
			return val * val;
		}

		/// <summary>
		/// Возвращает наименьшее из чисел a и b
		/// </summary>
		/// <param name="a">Первое из чисел</param>
		/// <param name="b">Второе из чисел</param>
		/// <returns>Наименьшее из чисел a и b</returns>
		private static int Min(int a, int b)
		{
			if(a < b)
				return a;
			else
				return b;
		}

		/// <summary>
		/// Возвращает наибольшее из чисел a и b
		/// </summary>
		/// <param name="a">Первое из чисел</param>
		/// <param name="b">Второе из чисел</param>
		/// <returns>Наибольшее из чисел a и b</returns>
		private static int Max(int a, int b)
		{
			if(a > b)
				return a;
			else
				return b;
		}
	
		#endregion
		
		/// <summary>
		/// Проверяет пересекаются ли два сегмента
		/// </summary>
		/// <param name="series1">Первый сегмент</param>
		/// <param name="series2">Второй сегмент</param>
		/// <returns>TRUE - пересекаются, FALSE - не пересекаются</returns>
		private static bool IsIntersect(Series series1, Series series2)
		{
			// Ends are inclusive, so [2,5] and [5,9] overlap (5-5+1 = 1), while [2,4] and [5,9] do
			// not (4-5+1 = 0). Runs that touch only diagonally stay separate objects.
			if ((Min(series1.end, series2.end)-Max(series1.begin, series2.begin)+1) > 0)
				return true;
			else 
				return false;
		}

		/// <summary>
		/// Выполняет обработку учета объектов на одной строке
		/// </summary>
		/// <param name="completeObjects">Полностью определенные объекты</param>
		/// <param name="objects2View">Анализируемые объекты</param>
		/// <param name="newObjects">Вновь появившиеся объекты</param>
		private static void ProcessImageObject(ArrayList completeObjects, ArrayList objects2View, ArrayList newObjects)
		{
			ImageObject obj, obj2;

			//Выполняем слияние объектов
			for(int i=0; i<objects2View.Count; i++)
			{
				obj = (ImageObject)objects2View[i];
				if (obj.mergeWith.Count != 0)
				{
					for(int j=0; j<obj.mergeWith.Count; j++)
					{
						obj2 = (ImageObject)obj.mergeWith[j];
						// cX and cY still hold unnormalised sums here, so adding them is valid;
						// MarkupImage divides by area only after every merge is done.
						obj.seriesList.AddRange(obj2.seriesList);
						obj.lastRow.AddRange(obj2.lastRow);
						obj.series2Add.AddRange(obj2.series2Add);
						// Objects queued under obj2 join this loop, which reads the count anew.
						obj.mergeWith.AddRange(obj2.mergeWith);
						obj.area += obj2.area;
						if (obj.xMin > obj2.xMin) obj.xMin = obj2.xMin;
						if (obj.xMax < obj2.xMax) obj.xMax = obj2.xMax;
						if (obj.yMin > obj2.yMin) obj.yMin = obj2.yMin;
						if (obj.yMax < obj2.yMax) obj.yMax = obj2.yMax;
						obj.cX += obj2.cX;
						obj.cY += obj2.cY;
						objects2View.Remove(obj2);
					}
					obj.mergeWith.Clear();
					i = objects2View.IndexOf(obj);
				}
			}
 
			//Переносим информацию о строке в массив полносью определенных
			//объектов, объекты, не пересекающие с текущей строкой объединяем
			for(int i =0; i<objects2View.Count; i++)
			{
				obj = (ImageObject)objects2View[i];
				obj.seriesList.AddRange(obj.lastRow);
				obj.lastRow.Clear();
				// The current row's segments become lastRow, the only list the next row is tested
				// against.
				obj.lastRow.AddRange(obj.series2Add);
				obj.series2Add.Clear();
				// An object that no segment of the current row touched cannot grow any further, so
				// it is complete.
				if (! obj.intersected)
				{
					completeObjects.Add(obj);
					objects2View.Remove(obj);
					i--;
				}
				else
					obj.intersected = false;
			}
			
			//Добавляем вновь появившиеся объекты
			objects2View.AddRange(newObjects);
			newObjects.Clear();
		}

		/// <summary>
		/// Находит объекты на изображении
		/// </summary>
		/// <param name="bmp">Изображение, подлежащее обработке</param>
		/// <returns>Список найденных образов</returns> 
		public static ArrayList MarkupImage(byte [,] bmp)
		{
			ArrayList completeObjects = new ArrayList();
			ArrayList objects2View = new ArrayList();
			ArrayList newObjects = new ArrayList();

			ImageObject imgObj, imgObj2;
			Series series, lastSeries;
			// Series is a struct, so each Add boxes a copy; reusing this variable for the next run
			// leaves segments already stored unchanged.
			series = default(Series);
	
			int height = bmp.GetLength(0);
			int width = bmp.GetLength(1);

			int i, j, k, l;

			//цикл по строкам изображения
			for(i = 0; i < height; i++)
			{
				//цикл по элементам строки
				for(j = 0; j < width; j++)
				{
					if (bmp[i,j] == 0xFF)
					{
						//фиксируем сегмент
						if ((j == 0) || bmp[i,j-1] == 0 )
						{
							series.rootObject = null;
							series.begin = j;
						}
						if ((j == width-1) || bmp[i,j+1] == 0 )
						{
							series.end = j;
							series.row = i;
							//формируем для текущего сегмента,
							//сведения об объекте, к которому данный
							//сегмент можеть принадлежать
							for (k=0; k<objects2View.Count; k++)
							{
								imgObj = (ImageObject) objects2View[k];
								for (l=0; l<imgObj.lastRow.Count; l++)
								{
									lastSeries = (Series)imgObj.lastRow[l];
									if (IsIntersect(lastSeries, series))
									{
										imgObj.intersected = true;
										// An object already queued for merging this row stands
										// for the group of its topmost root.
										imgObj2 = imgObj;
										while (imgObj2.rootObject != null)
											imgObj2 = imgObj2.rootObject;
										//уже определен другой родительский объект
										if (series.rootObject != null)
										{
											// The segment is already counted in its first root, so
											// a further overlapping group is queued for merging
											// once and its pixels are not added a second time.
											if (imgObj2 != series.rootObject)
											{
												series.rootObject.mergeWith.Add(imgObj2);
												imgObj2.rootObject = series.rootObject;
											}
											break;
										}
										else
										{
											//это новый родительский объект
											//пересекающейся строки
											series.rootObject = imgObj2;
											imgObj.series2Add.Add(series);
											int count = series.end-series.begin+1;
											imgObj.area+= count;
											if (imgObj.xMin > series.begin)
												imgObj.xMin = series.begin;
											if (imgObj.xMax < series.end)
												imgObj.xMax = series.end;
											if (imgObj.yMin > series.row)
												imgObj.yMin = series.row;
											if (imgObj.yMax < series.row)
												imgObj.yMax = series.row;
											// This adds the sum of x over the run (an arithmetic
											// series): for begin 3 and end 6, count is 4 and 9*4/2
											// = 18 = 3+4+5+6.
											imgObj.cX += (series.begin + series.end) * count / 2.0;
											imgObj.cY += series.row * count;
										}
										break;
									}
								}
							}
							//необнаружено родительского объекта, формируем 
							//вновь появившийся объект
							if (series.rootObject == null)
							{
								imgObj2 = new ImageObject();
								imgObj2.lastRow.Add(series);
								int count = series.end-series.begin+1;
								imgObj2.area = count;
								imgObj2.xMin = series.begin;
								imgObj2.xMax = series.end;
								imgObj2.yMin = imgObj2.yMax = series.row;
								imgObj2.cX = (series.begin + series.end) * count /2.0;
								imgObj2.cY = series.row * count;
								newObjects.Add(imgObj2);
							}

						}
					}
				}
				//Завершающие действия для текущей строки
				ProcessImageObject(completeObjects, objects2View, newObjects);
			}
			//Завершающие действия для последней строки
			ProcessImageObject(completeObjects, objects2View, newObjects);
			//Расчитываем координаты центров объектов
			for(k=0; k<completeObjects.Count; k++)
			{
				imgObj = (ImageObject) completeObjects[k];
				// area is at least one pixel for every object, so this turns the sums into the
				// centroid.
				imgObj.cX /= imgObj.area;
				imgObj.cY /= imgObj.area;
			
				//Освобождение память, неосвобождается, так как
				//элементы объекта Series используются дальше в других функциях
				for (l=0;l<imgObj.seriesList.Count; l++)
				{
					series = (Series)imgObj.seriesList[l];
					series.rootObject = null;
				}
			}
			//Возвращаем список образов
			return completeObjects;
		}

		/// <summary>
		/// Рассчитывает центральный момент объекта
		/// </summary>
		/// <param name="obj">Описание объекта изобрадения</param>
		/// <param name="i">Старший показатель степени</param>
		/// <param name="j">Младший показатель степени</param>
		/// <returns>Центральный момент</returns>
		private static double CentralMoment(ImageObject obj, int i, int j)
		{
			// Sums (x-cX)^i * (y-cY)^j over the object's pixels, so i is the power of x and j the
			// power of y. cX and cY must already be normalised.
			double res=0;
			int k;
			Series series;
			double b;
			for(k=0; k<obj.seriesList.Count; k++)
			{
				series = (Series)obj.seriesList[k];
				// The y factor is the same for every pixel of a row, so it is computed once per
				// segment.
				b = Math.Pow(series.row-obj.cY,j);
				for (int x=series.begin; x<= series.end; x++)
					res += Math.Pow(x-obj.cX,i) * b;
			}
			return res;
		}

		/// <summary>
		/// Расчитывает расстояние между образами
		/// </summary>
		/// <param name="obj1">Первый образ</param>
		/// <param name="obj2">Второй образ</param>
		/// <returns>Расстояние</returns>
		private static double GetDistance(ImageObject obj1, ImageObject obj2)
		{
			return Math.Sqrt(Sqr(obj1.cX-obj2.cX) + Sqr(obj1.cY-obj2.cY));
		}

		/// <summary>
		/// Провекрка образа на принадлежность к внутренним маркерам
		/// </summary>
		/// <param name="nearBigMarker">Образ, когорый может быть маркером</param>
		/// <param name="testObj">Образ, который предположительно маркер</param>
		/// <returns>TRUE - является маркером, FALSE - не является маркером</returns>
		private static bool IsSmallMarker(ImageObject nearBigMarker, ImageObject testObj)
		{
			// Matches an object within 30 pixels of the reference whose area is less than 1/1.6 of
			// the reference's.
			if (GetDistance(nearBigMarker, testObj) < 30 &&
				Math.Abs(nearBigMarker.theta-testObj.theta) < 2.0 && 
				(double)nearBigMarker.area/testObj.area > 1.6)
				return true;
			else 
				return false;
		}

		/// <summary>
		/// Поиск маркеров
		/// </summary>
		/// <param name="completeObjects">Список образов изображения</param>
		/// <param name="markersCount">Количество маркеров</param>
		/// <returns>Образы маркеров, количество которых определяется параметров markersCount</returns>
		private static ArrayList FindMarkers(ArrayList completeObjects, int markersCount)
		{
			ArrayList markers = new ArrayList();

			for(int i=0; i<completeObjects.Count; i++)
			{
				markers.Clear();
				markers.Add(completeObjects[i]);
				for(int j=0; j<completeObjects.Count; j++)
				{
					ImageObject obj = (ImageObject)completeObjects[j];
					if (markers.IndexOf(obj) < 0)
					{
						for(int k=0; k<markers.Count; k++)
						{
							ImageObject marker = (ImageObject)markers[k];
							if (GetDistance(obj, marker) < 50 &&
								(double)Math.Max(marker.area,obj.area)/Math.Min(marker.area,obj.area) < 1.2 &&
								(double)Math.Min(marker.area,obj.area)/Math.Max(marker.area,obj.area) > 0.8 &&
								Math.Abs(marker.extension - obj.extension) < 8 &&
								Math.Abs(marker.breadth - obj.breadth) < 8 &&
								Math.Abs(marker.theta-obj.theta) < 3.0 )
							{
								markers.Add(obj);
								// Scanning restarts after each addition so that objects rejected
								// earlier are tested again against the new member.
								j = -1;
								break;
							}
						}
					}
				}
				// The first seed whose cluster has exactly markersCount members wins; a cluster
				// that grew larger does not count, and the next seed is tried.
				if (markers.Count == markersCount)
					break;
			}
			//если количество маркеров<>markersCount, то обнуляем список,
			// результат обработки данного изображения становится не валидным
			if (markers.Count != markersCount)
				markers.Clear();
			return markers;
		}

		/// <summary>
		/// Фильтрует найденные образы и возвращает маркеры изображения
		/// </summary>
		/// <param name="completeObjects">Список образов, найденных на изображении</param>
		/// <returns></returns>
		public static ArrayList FilterObjects(ArrayList completeObjects)
		{

			ImageObject imgObj, imgObj2;
			Series series;

			//Фильтрация образов по протяженности и площади
			for(int i=0; i<completeObjects.Count; i++)
			{
				imgObj = (ImageObject)completeObjects[i];
				int br = imgObj.xMax - imgObj.xMin+1;
				int ext = imgObj.yMax - imgObj.yMin+1 ;
				// Each side of the bounding box must be between 5 and numberWidth (50) pixels, and
				// the area must be between 60 and 530 pixels.
				if ( ext > numberWidth || br > numberWidth 
					|| ext < 5 || br < 5 
					|| imgObj.area <60 || imgObj.area > 530)
				{
					completeObjects.Remove(imgObj);
					i--;
				}
				else
				{
					//Расчет квадратичной вытянутости
					double l20 = CentralMoment(imgObj,0,2);
					double l11 = CentralMoment(imgObj,1,1);
					double l02 = CentralMoment(imgObj,2,0);
					// (k1+k2)/(k1-k2) is the ratio of the larger to the smaller eigenvalue of the
					// second-moment matrix: a round blob gives k2 = 0 and a ratio of 1, and a thin
					// bar gives a large ratio.
					double k1=l02+l20;
					double k2=Math.Sqrt(Sqr(l02-l20)+4*Sqr(l11));
					imgObj.elongation = (k1+k2)/(k1-k2);
				}
			}

			//Отсекаем по граду вытянутости
			for(int i=0; i<completeObjects.Count; i++)
			{
				imgObj = (ImageObject)completeObjects[i];
				if (imgObj.elongation < 6 || imgObj.elongation > 75)
				{
					completeObjects.Remove(imgObj);
					i--;
				}
				else
				{
					//Расчет центрального момента
					double l20 = CentralMoment(imgObj,0,2);
					double l11 = CentralMoment(imgObj,1,1);
					double l02 = CentralMoment(imgObj,2,0);
					// Math.Atan returns a value in (-π/2, π/2), so theta always lies within (-π/4,
					// π/4).
					imgObj.theta = -0.5 * Math.Atan(2*l11/(l02-l20));
				}
			}

			//Определяем градус вытянутости и размер образа по основным осям
			for(int i=0; i<completeObjects.Count; i++)
			{
				imgObj = (ImageObject)completeObjects[i];
				int br=0;
				int ext=0;
				bool flag = false;
				//Главная(короткая) ось
				double costh = Math.Cos(imgObj.theta);
				double sinth = Math.Sin(imgObj.theta);
				//Дополнительная (длинная ось)
				double costhD = Math.Cos(imgObj.theta + Math.PI / 2);
				double sinthD = Math.Sin(imgObj.theta + Math.PI / 2);
				//Начинаем от центра
				while(!flag)
				{
					//Определяем координаты в центре образа, идем вдоль главной оси вправо
					int x = Round(imgObj.cX + br*costh);
					// Image rows grow downward, so a positive angle moves toward smaller y.
					int y = Round(imgObj.cY - br*sinth);
					flag = true;
					//пытаемся обнаружить перечение
					for(int j=0; j<imgObj.seriesList.Count; j++)
					{
						series = (Series) imgObj.seriesList[j];
						if (series.begin <= x && series.end >= x && series.row == y )
						{
							ext = br;
							flag = false;
							break;
						}
					}
					//Если пересечения нет, то проверим, не вышили ли мы за рамки образа
					if (flag && (x >= imgObj.xMin && x <= imgObj.xMax && y >= imgObj.yMin && y <= imgObj.yMax))
						flag = false;
					br++;
				}
				imgObj.breadth = ext;
				br=ext=0;
				flag=false;
				
				//Переходим к противоположнуму краю
				//Движение влево по главной оси
				while(!flag)
				{
					//Определяем координаты в центре образа, идем вдоль главной оси влево
					int x = Round(imgObj.cX - br*costh);
					int y = Round(imgObj.cY + br*sinth);
					flag = true;
					//пытаемся обнаружить перечение
					for(int j=0; j<imgObj.seriesList.Count; j++)
					{
						series = (Series) imgObj.seriesList[j];
						if (series.begin <= x && series.end >= x && series.row == y )
						{
							ext = br;
							flag = false;
							break;
						}
					}
					//Если пересечения нет, то проверим, не вышили ли мы за рамки образа
					if (flag && (x >= imgObj.xMin && x <= imgObj.xMax && y >= imgObj.yMin && y <= imgObj.yMax))
						flag = false;
					br++;
				}
				imgObj.breadth+=ext;
				br=ext=0;
				flag=false;

				//Вычисляем протяженность
				//Движение вправо по дополнительной оси
				while(!flag)
				{
					//Определяем координаты в центре образа, идем вдоль дополнительной оси вверх
					int x = Round(imgObj.cX + br*costhD);
					int y = Round(imgObj.cY - br*sinthD);
					flag = true;
					//пытаемся обнаружить перечение
					for(int j=0; j<imgObj.seriesList.Count; j++)
					{
						series = (Series) imgObj.seriesList[j];
						if (series.begin <= x && series.end >= x && series.row == y )
						{
							ext = br;
							flag = false;
							break;
						}
					}
					//Если пересечения нет, то проверим, не вышили ли мы за рамки образа
					if (flag && (x >= imgObj.xMin && x <= imgObj.xMax && y >= imgObj.yMin && y <= imgObj.yMax))
						flag = false;
					br++;
				}
				imgObj.extension=ext;
				br=ext=0;
				flag=false;

				//Переходим к противоположнуму краю
				//Движение влево по дополнительной оси
				while(!flag)
				{
				//Определяем координаты в центре образа, идем вдоль дополнительной оси вправо
					int x = Round(imgObj.cX - br*costhD);
					int y = Round(imgObj.cY + br*sinthD);
					flag = true;
					//пытаемся обнаружить перечение
					for(int j=0; j<imgObj.seriesList.Count; j++)
					{
						series = (Series) imgObj.seriesList[j];
						if (series.begin <= x && series.end >= x && series.row == y )
						{
							ext = br;
							flag = false;
							break;
						}
					}
					//Если пересечения нет, то проверим, не вышили ли мы за рамки образа
					if (flag && (x >= imgObj.xMin && x <= imgObj.xMax && y >= imgObj.yMin && y <= imgObj.yMax))
						flag = false;
					br++;
				}
				imgObj.extension+=ext;
				//Если ширина объекта больше его протяженности,
				//то меняем их местами
				if (imgObj.extension < imgObj.breadth)
				{
					ext = imgObj.extension;
					imgObj.extension = imgObj.breadth;
					imgObj.breadth = ext;
				}
			}

			//Отсекаем по отношению (Nпикселей/Nпикселей_эллипса)
			for(int i=0; i<completeObjects.Count; i++)
			{
				imgObj = (ImageObject)completeObjects[i];
				// This is the product of the two axis lengths. For extension 40, breadth 5 and
				// area 180, the ratio is 200/180 = 1.11, which is kept.
				double areaEll = imgObj.extension*imgObj.breadth;
				if (areaEll/imgObj.area < 0.28 || areaEll/imgObj.area > 1.2)
				{
					completeObjects.Remove(imgObj);
					i--;
				}
			}
			
			//Отсекаем одиночне объекты и объекты находяшиеся на удалении от 60 и более пикселей
			for(int i=0; i<completeObjects.Count; i++)
			{
				imgObj = (ImageObject)completeObjects[i];
				bool flag = false;
				for(int j=0; j<completeObjects.Count; j++)
				{
					imgObj2 = (ImageObject) completeObjects[j];
					// Markers come in groups, so an object with no other survivor within 60 pixels
					// is dropped.
					if (imgObj2 != imgObj && GetDistance(imgObj2, imgObj) < 60)
					{
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					completeObjects.Remove(imgObj);
					i--;
				}
			}

			//Поиск 7 центров
			ArrayList markers = FindMarkers(completeObjects, 7);
			//Нет 7 центров! Ищем 6 центов
			if (markers.Count == 0)
			{
				markers = FindMarkers(completeObjects, 6);
				//Нет и 6 центров
				if (markers.Count == 0)
					return markers;
			}

			//Разбиваем центры на пары 3-х по обе стороны
			//Создаем линию и определяем ряд и столбец матрицы, по которому перемещаем образы
			//в нужном направлении
			ImageObject m1 = (ImageObject)markers[0], m2 = (ImageObject)markers[0];
			// The axis on which the markers spread more, by summed distance from the first marker,
			// decides whether the end markers m1 and m2 are picked by x or by y.
			double ymax=0, xmax=0;
			for(int i=1; i<markers.Count; i++)
			{
				imgObj = (ImageObject)markers[i];
				xmax += Math.Abs(m1.cX-imgObj.cX);
				ymax += Math.Abs(m1.cY-imgObj.cY);
			}
			if (xmax >= ymax)
			{
				for(int i=1; i<markers.Count; i++)
				{
					imgObj = (ImageObject)markers[i];
					if (m1.cX > imgObj.cX)
						m1 = imgObj;
					if (m2.cX < imgObj.cX)
						m2 = imgObj;
				}
			}
			else
			{
				for(int i=1; i<markers.Count; i++)
				{
					imgObj = (ImageObject)markers[i];
					if (m1.cY < imgObj.cY)
						m1 = imgObj;
					if (m2.cY > imgObj.cY)
						m2 = imgObj;
				}
			}

			// Markers are removed from the candidates so that none of them can be matched below as
			// an inner marker.
			for(int i=0; i<markers.Count; i++)
				completeObjects.Remove(markers[i]);

			//Если не хватает еще одного маркера, то расчитываем его положение и
			//проверяем наличыие
			if (markers.Count == 6)
			{
				// With only six markers, an end marker is looked for 20% of the m1–m2 span beyond
				// each end. For m1.cX = 100 and m2.cX = 300, that gives 60 and 340. Only the
				// fields read by IsSmallMarker are set.
				ImageObject m11 = new ImageObject();
				m11.area = m1.area;
				m11.theta = m1.theta;
				m11.cX = m1.cX-(m2.cX-m1.cX)*0.2;
				m11.cY = m1.cY-(m2.cY-m1.cY)*0.2;
				ImageObject m22 = new ImageObject();
				m22.area = m2.area;
				m22.theta = m2.theta;
				m22.cX = m2.cX-(m1.cX-m2.cX)*0.2;
				m22.cY = m2.cY-(m1.cY-m2.cY)*0.2;

				for(int j=0; j<completeObjects.Count; j++)
				{
					imgObj = (ImageObject)completeObjects[j];
					if (IsSmallMarker(m11, imgObj))
					{
						m1 = m11;
						break;
					}
					if (IsSmallMarker(m22, imgObj))
					{
						m2 = m22;
						break;
					}
				}

			}

			//Определяем принадлежит ли образ маркеру
			ImageObject insideMarker=null;
			for(int i=0; i<completeObjects.Count; i++)
			{
				imgObj = (ImageObject)completeObjects[i];
				// For each object, m1 is tested before m2, and the first match wins. rootObject
				// records which end marker the inner marker belongs to.
				if (IsSmallMarker(m1, imgObj))
				{
					insideMarker = imgObj;
					insideMarker.rootObject = m1;
					break;
				}
				if (IsSmallMarker(m2, imgObj))
				{
					insideMarker = imgObj;
					insideMarker.rootObject = m2;
					break;
				}

			}

			//Поиск маркера, центрального в пачке из 3-х внутренних маркеров
			ImageObject mediumMarker=null;
			if (insideMarker != null)
			{
				for(int i=0; i<markers.Count; i++)
				{
					imgObj = (ImageObject)markers[i];
					if (imgObj != insideMarker.rootObject && 
						GetDistance(insideMarker.rootObject,imgObj) < 54 && 
						(double)insideMarker.rootObject.area / imgObj.area < 1.1)
					{
						mediumMarker = imgObj;
						break;
					}
				}
			}
			
			//Формируем массив маркеров
			markers.Clear();
			// The order here is end, medium, end, inner, and CutIndex reads the markers by
			// position. The list stays empty if either the inner or the medium marker is missing.
			if (insideMarker != null && mediumMarker != null)
			{
				markers.Add(m1);
				markers.Add(mediumMarker);
				markers.Add(m2);
				markers.Add(insideMarker);
			}
			return markers;
		}

		/// <summary>
		/// Обрезка индекса на исходном изображении и приведение к прямоугольному виду
		/// </summary>
		/// <param name="markers">маркеры используемые при обрезке индекса</param>
		/// <param name="grayImg">Полутоновое исходное изображение</param>
		/// <param name="srcBmp">Исходное бинарное изображения</param>
		/// <returns></returns>
		public static byte[,] CutIndex(ArrayList markers, byte[,] grayImg, Bitmap srcBmp)
		{
			// The markers are expected in the four-element order built by FilterObjects.
			if (markers.Count == 0)
				return null;

			ImageObject m1 = (ImageObject)markers[0];
			ImageObject m2 = (ImageObject)markers[1];
			ImageObject m3 = (ImageObject)markers[2];
			ImageObject m4 = (ImageObject)markers[3];
			PointF P1B, P1T, P2B, P2T;
			double x,y;
			//Зона неучета индекса, точки вычисляются включительно
			double d1=5.8;
			//Внуений центральный маркер левее слева или справа
			int mu = 1;
			// mu flips the side of the strip depending on which end marker owns the inner marker.
			if (m4.rootObject == m3)
				mu = -1;
			//Вычисление точек границы неучета индекса
			x = m2.cX-(m3.cX-m1.cX)*0.08*mu;
			y = m2.cY-(m3.cY-m1.cY)*0.08*mu;
			// The vector from the end marker to the inner marker sets the strip's direction and
			// scale. If the two are 10 pixels apart, the strip runs from 7 to 58 pixels away.
			P1T = new PointF((float)(x + (m4.cX-m4.rootObject.cX)*0.7),
				(float)(y + (m4.cY-m4.rootObject.cY)*0.7));
			P1B = new PointF( (float)(x + (m4.cX-m4.rootObject.cX)*d1),
				(float)(y + (m4.cY-m4.rootObject.cY)*d1) );
			x = m4.rootObject.cX+(m3.cX-m1.cX)*1.08*mu;
			y = m4.rootObject.cY+(m3.cY-m1.cY)*1.08*mu;
			P2T = new PointF((float)(x + (m4.cX-m4.rootObject.cX)*0.7),
				(float)(y + (m4.cY-m4.rootObject.cY)*0.7));
			P2B = new PointF( (float)(x + (m4.cX-m4.rootObject.cX)*d1),
				(float)(y + (m4.cY-m4.rootObject.cY)*d1) );
			GraphicsPath gph = new GraphicsPath();
			gph.AddLine(P1T, P1B);
			gph.AddLine(P1B, P2B);
			gph.AddLine(P2B, P2T);
			gph.AddLine(P2T, P1T);
			// Only the part of the strip inside the image is sampled; the rest stays paper.
			Region myRegion = new Region(new Rectangle(0, 0, grayImg.GetLength(1), grayImg.GetLength(0)));
			myRegion.Intersect(gph);

			//Определение ориентации и сторон выделения индекса
			double dx,dy;
			if (m4.rootObject == m1)
			{
				dx = m3.cX-m1.cX;
				dy = m1.cY-m3.cY;
			}
			else
			{
				dx = m1.cX-m3.cX;
				dy = m3.cY-m1.cY;
			}
	
			//Формирование бинарного изображения индекса
			byte [,] binIndex = new  byte[indexHeight,indexWidth];
			// xT and yT are output pixels per source pixel. For a top edge 150 pixels long, xT = 2
			// and each output column advances 0.5 source pixels.
			double xT = indexWidth/Math.Sqrt(Sqr(P1T.X-P2T.X)+Sqr(P1T.Y-P2T.Y));
			double yT = indexHeight/Math.Sqrt(Sqr(P1T.X-P1B.X)+Sqr(P1T.Y-P1B.Y));
			double phi = Math.Atan2(dy, dx);
			double sinphi = Math.Sin(phi);
			double cosphi = Math.Cos(phi);
			//Интерполируемые точки изображения
			byte [,] map = new byte [2,2];
			for(int i=0; i<indexHeight; i++)
			for(int j=0; j<indexWidth; j++)
			{

				x = j/xT;
				y = i/yT;
				// This rotates the output offset by phi and moves it to P1T, giving the source
				// position.
				double U = x*cosphi+y*sinphi+P1T.X;
				double V = -x*sinphi+y*cosphi+P1T.Y;
				Point P = new Point((int)U,(int)V);
				if (myRegion.IsVisible(P))
				{
					//Следим за выходом из границ
					int rU = P.X+1, rV = P.Y+1;
					if (! myRegion.IsVisible(P.X, rV))
						rV = P.Y;
					if (! myRegion.IsVisible(rU, P.Y))
						rU = P.X;
					map[0,0] = grayImg[P.Y,P.X];
					map[0,1] = grayImg[P.Y,rU];
					map[1,0] = grayImg[rV,P.X];
					map[1,1] = grayImg[rV,rU];
					//Интерполяция
					byte interpolatedPixel = 
						(byte)Round((P.Y+1-V)* (P.X+1-U)* map[0,0] + 
						(P.Y+1-V) * (U-P.X) * map[0,1] + 
						(V-P.Y) * (P.X+1-U) * map[1,0] + 
						(V-P.Y) * (U-P.X) * map[1,1]);
					binIndex[i,j] = interpolatedPixel;
				}
				else
					binIndex[i,j] = 0xFF;
			}
			//Рисуем выделение
			Graphics gr = Graphics.FromImage(srcBmp);
			Pen redPen = new Pen(Color.Red, 2);
			gr.DrawPath(redPen, gph);
			gr.Dispose();
			redPen.Dispose();
			myRegion.Dispose();
			gph.Dispose();
			return binIndex;
		}

		/// <summary>
		/// Функция отбрасывает лишники объекты на индексе
		/// </summary>
		/// <param name="binIndex">Бинарный массив представляющий индекс</param>
		/// <returns></returns>
		public static ArrayList FilterIndex(byte [,] binIndex)
		{
			ArrayList completeObjects = MarkupImage(binIndex);
			if (completeObjects.Count == 0)
				return completeObjects;

			ImageObject imgObj = (ImageObject)completeObjects[0], imgObj2;
			//Поиск объекта с площадью наибольшей площадью
			for(int i=1; i<completeObjects.Count; i++)
			{
				imgObj2 = (ImageObject)completeObjects[i];
				if (imgObj.area < imgObj2.area)
					imgObj = imgObj2;
			}
			//Исключения ненужных объекто - номера могут состоять из прочерков,
			//откидываем все, что обнаруженно после такого объекта
			for(int i=0; i<completeObjects.Count; i++)
			{
				imgObj2 = (ImageObject)completeObjects[i];
				// Every object other than the largest one is removed if its area is below
				// numberWidth (50) pixels and its centroid lies more than 3 pixels from the
				// largest one's.
				if (imgObj != imgObj2 && imgObj2.area < numberWidth && GetDistance(imgObj, imgObj2) > 3)
				{
					completeObjects.Remove(imgObj2);
					i--;
				}
			}
			return completeObjects;
		}

		/// <summary>
		/// Распознает номер номера маркера
		/// </summary>
		/// <param name="numberObj">Массив объектов составляющих номер номера</param>
		/// <param name="NNet">Нейронная сеть используемая для распознавания</param>
		/// <returns>Распознанную цифру, или badIndexNumber</returns>
		private static byte RecognizeIndexNumber(ArrayList numberObj, NeuronNet NNet)
		{
			// An empty cell yields badIndexNumber without calling the network.
			if (numberObj.Count == 0)
				return badIndexNumber;

			ImageObject imgObj;
			//Поиск прямоугольника в котором расположен номер номера
			int xMin = (numberObj[0] as ImageObject).xMin;
			int yMin = (numberObj[0] as ImageObject).yMin;
			int xMax = (numberObj[0] as ImageObject).xMax;
			int yMax = (numberObj[0] as ImageObject).yMax;
			for(int i=1; i<numberObj.Count; i++)
			{
				imgObj = (ImageObject)numberObj[i];
				if (imgObj.xMin < xMin)
					xMin = imgObj.xMin;
				if (imgObj.yMin < yMin)
					yMin = imgObj.yMin;
				if (imgObj.xMax > xMax)
					xMax = imgObj.xMax;
				if (imgObj.yMax > yMax)
					yMax = imgObj.yMax;
			
			}
			int width = xMax-xMin+1, height = yMax-yMin+1;
			//Создание вспомогательного бинарного изображения на основе объектов
			byte [,] bmpNum = new byte[height,width];
			for(int j=0; j<numberObj.Count; j++)
			{
				imgObj = (ImageObject)numberObj[j];
				for(int i=0; i<imgObj.seriesList.Count; i++)
				{
					Series serie = (Series)imgObj.seriesList[i];
					for(int k=serie.begin; k<=serie.end; k++)
						bmpNum[serie.row-yMin, k-xMin] = 0xFF;
				}
			}

			byte [,] trueNumBin = new  byte[numberHeight,numberWidth];

			// Width and height are scaled separately to 50 by 90, so the digit's aspect ratio is
			// not kept.
			double xT = (double)numberWidth / width;
			double yT = (double)numberHeight / height;

			//Интерполируемы точки изображения
			byte [,] map = new byte [2,2];
			for(int i=0; i<numberHeight; i++)
				for(int j=0; j<numberWidth; j++)
				{
					double x = j/xT;
					double y = i/yT;
					Point P = new Point((int)x,(int)y);
					//Следим за выходом из границ
					int rX = P.X+1, rY = P.Y+1;
					// x stays below width because j < 50, so only the +1 neighbour needs clamping.
					if (rX == width)
						rX = width-1;
					if (rY == height)
						rY = height-1;
					map[0,0] = bmpNum[P.Y,P.X];
					map[0,1] = bmpNum[P.Y,rX];
					map[1,0] = bmpNum[rY,P.X];
					map[1,1] = bmpNum[rY,rX];
					//Интерполяция
					byte interpolatedPixel = 
						(byte)Round((P.Y+1-y)* (P.X+1-x)* map[0,0] + 
						(P.Y+1-y) * (x-P.X) * map[0,1] + 
						(y-P.Y) * (P.X+1-x) * map[1,0] + 
						(y-P.Y) * (x-P.X) * map[1,1]);
					// Interpolated values from 0 to 126 become 0; everything else becomes 0xFF.
					if (interpolatedPixel < 127)
						trueNumBin[i,j] = 0;
					else
						trueNumBin[i,j] = 0xFF;
				}
			//Формирование входного слоя нейронной сети
			//Было бы эффективнее получать сразу входной слой,
			//но с целью демонстрации код пишется так.
			NetEnter netEnter = new NetEnter(numberHeight*numberWidth);
			for(int i=0; i<numberHeight; i++)
				for(int j=0; j<numberWidth; j++)
				{
					// Row-major order: input index = i*50 + j, 4500 inputs in all.
					netEnter.enterValues[i*numberWidth+j] = trueNumBin[i,j];
				}
			//Распознование
			return (byte)NNet.GetExitValue(netEnter);
		}
		
		/// <summary>
		/// Находит объекты на изображении индекса и распознает цифры номера
		/// </summary>
		/// <param name="indexObj">Объекты изображения индекса</param>
		/// <param name="NNet">Нейронная сеть</param>
		/// <returns>Массив распознанных цифр</returns>
		public static byte [] RecognizeIndex(ArrayList indexObj, NeuronNet NNet)
		{
			// The strip is cut into six 50-pixel columns. An object counts for a cell only if it
			// lies wholly inside it; one spanning 95..104 goes to no cell.
			byte [] res = new byte[6];
			ArrayList  num1 = new ArrayList(),
				num2 = new ArrayList(),
				num3 = new ArrayList(),
				num4 = new ArrayList(),
				num5 = new ArrayList(),
				num6 = new ArrayList();
			//Разделим объекты по группам
			for(int i=0; i<indexObj.Count;i++)
			{
				ImageObject imgObj = (ImageObject)indexObj[i]; 
				if (imgObj.xMin>=0 && imgObj.xMax < numberWidth)
					num1.Add(imgObj);
				if (imgObj.xMin>= numberWidth && imgObj.xMax < 100)
					num2.Add(imgObj);
				if (imgObj.xMin>= 100 && imgObj.xMax <150)
					num3.Add(imgObj);
				if (imgObj.xMin>= 150 && imgObj.xMax < 200)
					num4.Add(imgObj);
				if (imgObj.xMin>= 200 && imgObj.xMax < 250)
					num5.Add(imgObj);
				if (imgObj.xMin>=250 && imgObj.xMax < indexWidth)
					num6.Add(imgObj);
			}
			//Распознование
			res[0] = RecognizeIndexNumber(num1, NNet);
			res[1] = RecognizeIndexNumber(num2, NNet);
			res[2] = RecognizeIndexNumber(num3, NNet);
			res[3] = RecognizeIndexNumber(num4, NNet);
			res[4] = RecognizeIndexNumber(num5, NNet);
			res[5] = RecognizeIndexNumber(num6, NNet);
			return res;
		}
	}
}

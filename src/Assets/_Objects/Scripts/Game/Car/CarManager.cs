/*
 * Builds a ModelCar from saved part data by loading one part model at a time and mounting it on
 * the car's slots. SetupPlayerCar looks up the player's car and team and may load the team emblem
 * first. It then hands off to SetupRaceCar, which resets the car and starts SetupCarPart at index
 * zero. SetupCarPart walks the part-type enum by integer value and calls the matching Set* loader.
 * It continues only from that loader's completion callback, so parts mount strictly in enum order
 * and the final callback fires after the last one. Most Set* loaders fetch a resource through
 * ResourcesManager and attach it with ModelCar.SetParts, passing that part's data dictionary.
 */
using System.Collections.Generic;
using UnityEngine;


public class CarManager
{
        /// <summary>
        /// callback receives the car's name once every part is in place, and the emblem too when
        /// there is a team. It is invoked without a null check on either branch, so callers must
        /// supply one.
        /// </summary>
        public static void SetupPlayerCar(ModelCar car, string carId, System.Action<string> callback)
        {
                RaceCarData carData = GameDataManager.PlayerDataManager.GetRaceCarData(carId);
                string teamId = GameDataManager.PlayerDataManager.TeamId;

                // With a team, the emblem material is loaded before any part. It is applied only
                // after SetupRaceCar has finished, so it lands on a car that SetupRaceCar has
                // already reset and rebuilt.
                if(!Util.IsNullOrEmpty(teamId))
                {
                        EmblemManager.LoadEmblemMaterial(teamId, null, (Material mat) => {
                                SetupRaceCar(car, carData, (string carName) => {
                                        car.SetEmblem(mat);
                                        // carData.Name is passed rather than the carName argument.
                                        // Both come from the same RaceCarData, since SetupRaceCar
                                        // reports pairtDict.Name, so they always match.
                                        callback(carData.Name);
                                });
                        }, false);

                }
                else
                {
                        
                        SetupRaceCar(car, carData, (string carName) => {
                                callback(carData.Name);
                        });
                }
                
        }

        /// <summary>
        /// Clears the car, sets its name, then mounts every part in pairtDict.partsDict. Once the
        /// chain ends, the engine is shown when no body is mounted and hidden otherwise. For
        /// example, data with a chassis and motor but no body entry leaves the engine shown.
        /// </summary>
        public static void SetupRaceCar(ModelCar car, RaceCarData pairtDict, System.Action<string> callback = null)
        {
                car.Reset();
                car.carName = pairtDict.Name;

                SetupCarPart(car, 0, pairtDict.partsDict, () => {

                        // The car can be null by the time the chain completes. The name callback
                        // still runs in that case, so callers are always notified.
                        if(car != null)
                        {
                                if(!car.IsPartsMounted(PartsID.Body))
                                        car.ShowEngine();
                                else car.HideEngine();
                        }
                        if (callback != null) callback(pairtDict.Name);
                });

                
        }

        /// <summary>
        /// This is the recursive step of the part chain, and idx is the integer value of the part
        /// type to handle next. Each branch resumes with idx + 1 only from its loader's callback,
        /// so the next part starts after the previous one reports done. The final callback runs
        /// exactly once, when idx passes the last enum value.
        /// </summary>
        static void SetupCarPart(ModelCar car, int idx, Dictionary<EditablePartTypeEnum, PartsData> carDict, System.Action callback = null)
        {
                EditablePartTypeEnum type = (EditablePartTypeEnum)idx;
                // The chain ends at the first idx that is not a defined enum value, so any value
                // after a gap in the numbering is never visited. For example, if values 0 to 12
                // are defined, idx 13 lands here and fires the final callback.
                if (!System.Enum.IsDefined(typeof(EditablePartTypeEnum), (EditablePartTypeEnum)idx))
                {
                        callback();
                        return;
                }

                // Absent or null entries are skipped right away by moving to idx + 1 without
                // loading anything. A dictionary with no entries therefore walks straight to the
                // end.
                if(!carDict.ContainsKey(type) || carDict[type] == null)
                {
                        SetupCarPart(car, idx + 1, carDict, callback);
                        return;
                }

                PartsData data = carDict[type];

                // Every defined type needs a branch below. A type that matches none of them
                // neither recurses nor calls callback, so the chain stops there and SetupRaceCar's
                // completion never runs.
                if (type == EditablePartTypeEnum.body)
                {
                        // The cast to BodyData relies on the body entry holding that subtype; its
                        // sticker feeds the load, and its color is used afterwards.
                        SetBody(car, data.partsId, ((BodyData)data).sticker, () => {
                                // Body color is applied after the body model is mounted, and only
                                // to cars that are not shadow cars.
                                if(!car.shadowCar)
                                        car.SetBodyColor(((BodyData)data).color);
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }

                else if (type == EditablePartTypeEnum.chassis)
                {
                        SetChassis(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }

                else if (type == EditablePartTypeEnum.motor) {
                        SetMotor(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }

                else if (type == EditablePartTypeEnum.gearset) {
                        SetGearset(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }

                else if (type == EditablePartTypeEnum.wheel) {
                        SetWheel(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }

                else if (type == EditablePartTypeEnum.tire) {
                        SetTire(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }

                else if (type == EditablePartTypeEnum.frontstay) {
                        SetFrontStay(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }

                else if (type == EditablePartTypeEnum.midstay) {
                        SetMidStay(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }

                else if (type == EditablePartTypeEnum.rearstay) {
                        SetRearStay(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }

                else if (type == EditablePartTypeEnum.frontroller) {
                        SetFrontRoller(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });

                       
                }

                else if (type == EditablePartTypeEnum.midroller) {
                        // Mid rollers are mounted only when the car data has a non-null mid stay
                        // entry. Without one they are skipped even though their own entry exists,
                        // and the chain moves on.
                        if(!carDict.ContainsKey(EditablePartTypeEnum.midstay) || carDict[EditablePartTypeEnum.midstay] == null)
                        {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        }
                        else
                        {
                                SetMidRoller(car, data.partsId, () => {
                                        SetupCarPart(car, idx + 1, carDict, callback);
                                });
                        }
                }

                else if (type == EditablePartTypeEnum.rearroller) {
                        SetRearRoller(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }

                else if (type == EditablePartTypeEnum.battery) {
                        SetBattery(car, data.partsId, () => {
                                SetupCarPart(car, idx + 1, carDict, callback);
                        });
                        
                }
        }

        /// <summary>
        /// Passes straight through to ModelCar and is not part of the setup chain.
        /// </summary>
        public static void UnmountParts(ModelCar car, EditablePartTypeEnum mountType)
        {
                car.UnmountParts(mountType);
        }

        /// <summary>엠블럼을 세팅해주는 함수</summary>
        public static void SetEmblem(ModelCar car, Material emblem)
        {
                car.SetEmblem(emblem);
        }

        /// <summary>자동차 외형을 세팅해주는 함수</summary>
        public static void SetBody(ModelCar car, string partsId, string stickerId, System.Action callback = null)
        {
                // The sticker lookup is keyed by both the body id and the sticker id. Its texture
                // is passed to the loader along with the body id.
                StickerResData data = ResourcesManager.GetStickerRes(partsId, stickerId);
                ResourcesManager.LoadPartsResource(partsId, data.texture, (Parts3DRes parts) =>
                {
                        // The car is checked again inside the load callback because it can be gone
                        // by the time the resource arrives. callback still runs either way, so the
                        // chain always continues.
                        if (car != null)
                                car.SetParts(PartsType.body, PartsID.Body, parts, GameDataManager.PartsDataManager.GetPartsDict(partsId));

                        if (callback != null) callback();
                });
        }

        /// <summary>자동차 섀시 정보를 세팅해주는 함수</summary>
        public static void SetChassis(ModelCar car, string partsId, System.Action callback = null)
        {
                // Chassis, motor and gearset follow the same pattern: one resource, one slot, and
                // the part's own data dictionary.
                ResourcesManager.LoadPartsResource(partsId, (Parts3DRes parts) =>
                {
                        if (car != null)
                                car.SetParts(PartsType.chassis, PartsID.Chassis, parts, GameDataManager.PartsDataManager.GetPartsDict(partsId));

                        if (callback != null) callback();
                });
        }

        /// <summary>모터를 세팅해주는 함수</summary>
        public static void SetMotor(ModelCar car, string partsId, System.Action callback = null)
        {
                ResourcesManager.LoadPartsResource(partsId, (Parts3DRes parts) =>
                {
                        if (car != null)
                                car.SetParts(PartsType.motor, PartsID.Motor, parts, GameDataManager.PartsDataManager.GetPartsDict(partsId));

                        if (callback != null) callback();
                });
        }

        /// <summary>기어셋을 세팅해주는 함수</summary>
        public static void SetGearset(ModelCar car, string partsId, System.Action callback = null)
        {
                ResourcesManager.LoadPartsResource(partsId, (Parts3DRes parts) =>
                {
                        if (car != null)
                                car.SetParts(PartsType.gearset, PartsID.Gearset, parts, GameDataManager.PartsDataManager.GetPartsDict(partsId));

                        if (callback != null) callback();
                });
        }

        /// <summary>휠을 세팅해주는 함수</summary>
        public static void SetWheel(ModelCar car, string partsId, System.Action callback = null)
        {
                // The wheel's data may name a separate model through modelId, and without that key
                // the part id itself is loaded. SetParts still receives the dictionary looked up
                // by partsId.
                Dictionary<string, object> wheelDict = GameDataManager.PartsDataManager.GetPartsDict(partsId);
                string resId = partsId;

                if (wheelDict.ContainsKey("modelId"))
                        resId = (string)wheelDict["modelId"];

                ResourcesManager.LoadPartsResource(resId, (Parts3DRes parts) =>
                {
                        if (car != null)
                        {
                                // One loaded resource is mounted on all four wheel slots with the
                                // same data.
                                car.SetParts(PartsType.wheel, PartsID.FLWheel, parts, wheelDict);
                                car.SetParts(PartsType.wheel, PartsID.FRWheel, parts, wheelDict);
                                car.SetParts(PartsType.wheel, PartsID.BLWheel, parts, wheelDict);
                                car.SetParts(PartsType.wheel, PartsID.BRWheel, parts, wheelDict);

                                // The size key must be present and hold a string. The parsed size
                                // is copied onto all four tires, and the casts require each tire
                                // slot to already hold a TireParts object when the wheel finishes
                                // loading.
                                SizeType size = Util.ParseTo<SizeType>((string)wheelDict["size"]);
                                ((TireParts)car.GetPart(PartsID.FLTire)).Size = size;
                                ((TireParts)car.GetPart(PartsID.FRTire)).Size = size;
                                ((TireParts)car.GetPart(PartsID.BLTire)).Size = size;
                                ((TireParts)car.GetPart(PartsID.BRTire)).Size = size;

                                // The pivot height is read after the sizes are assigned. All four
                                // tires share the size, so the back-right tire stands for the set.
                                car.SetCarPivot(((TireParts)car.GetPart(PartsID.BRTire)).CarPivotHeight);
                        }

                        if (callback != null) callback();
                });
        }

        /// <summary>타이어를 세팅해주는 함수</summary>
        public static void SetTire(ModelCar car, string partsId, System.Action callback = null)
        {
                // The dictionary is fetched before the load starts and is shared by all four slots
                // in the callback.
                Dictionary<string, object> tireDict = GameDataManager.PartsDataManager.GetPartsDict(partsId);

                ResourcesManager.LoadPartsResource(partsId, (Parts3DRes parts) =>
                {
                        
                        if (car != null)
                        {
                                // The same model and data go on all four tire slots: front-left,
                                // front-right, back-left and back-right.
                                car.SetParts(PartsType.tire, PartsID.FLTire, parts, tireDict);
                                car.SetParts(PartsType.tire, PartsID.FRTire, parts, tireDict);
                                car.SetParts(PartsType.tire, PartsID.BLTire, parts, tireDict);
                                car.SetParts(PartsType.tire, PartsID.BRTire, parts, tireDict);
                        }
                        
                        if (callback != null) callback();
                });
        }

        /// <summary>배터리를 세팅해주는 함수</summary>
        public static void SetBattery(ModelCar car, string partsId, System.Action callback = null)
        {
                // Battery loads and mounts nothing. It only continues the chain at once, so a
                // battery entry never delays setup.
                if (callback != null) callback();
        }

        /// <summary>프론트 스테이를 세팅해주는 함수</summary>
        public static void SetFrontStay(ModelCar car, string partsId, System.Action callback = null)
        {
                // Each stay occupies a single slot, unlike wheels, tires and rollers, which are
                // mirrored across several slots.
                ResourcesManager.LoadPartsResource(partsId, (Parts3DRes parts) =>
                {
                        if (car != null)
                                car.SetParts(PartsType.frontstay, PartsID.FrontStay, parts, GameDataManager.PartsDataManager.GetPartsDict(partsId));

                        if (callback != null) callback();
                });
        }

        /// <summary>미드 스테이를 세팅해주는 함수</summary>
        public static void SetMidStay(ModelCar car, string partsId, System.Action callback = null)
        {
                ResourcesManager.LoadPartsResource(partsId, (Parts3DRes parts) =>
                {
                        if (car != null)
                                car.SetParts(PartsType.midstay, PartsID.MidStay, parts, GameDataManager.PartsDataManager.GetPartsDict(partsId));

                        if (callback != null) callback();
                });
        }

        /// <summary>리어 스테이를 세팅해주는 함수</summary>
        public static void SetRearStay(ModelCar car, string partsId, System.Action callback = null)
        {
                ResourcesManager.LoadPartsResource(partsId, (Parts3DRes parts) =>
                {
                        if (car != null)
                                car.SetParts(PartsType.rearstay, PartsID.RearStay, parts, GameDataManager.PartsDataManager.GetPartsDict(partsId));

                        if (callback != null) callback();
                });
        }

        /// <summary>전륜른 세팅해주는 함수</summary>
        public static void SetFrontRoller(ModelCar car, string partsId, System.Action callback = null)
        {
                // Roller data is looked up once per call and reused for both sides of the axle.
                Dictionary<string, object> rollerDict = GameDataManager.PartsDataManager.GetPartsDict(partsId);

                ResourcesManager.LoadPartsResource(partsId, (Parts3DRes parts) =>
                {
                        if (car != null)
                        {
                                // Rollers come in left/right pairs per axle, and the front pair
                                // shares one resource and dictionary.
                                car.SetParts(PartsType.roller, PartsID.FLRoller, parts, rollerDict);
                                car.SetParts(PartsType.roller, PartsID.FRRoller, parts, rollerDict);
                        }
                        if (callback != null) callback();
                });
        }

        /// <summary>중륜을 세팅해주는 함수</summary>
        public static void SetMidRoller(ModelCar car, string partsId, System.Action callback = null)
        {
                Dictionary<string, object> rollerDict = GameDataManager.PartsDataManager.GetPartsDict(partsId);

                ResourcesManager.LoadPartsResource(partsId, (Parts3DRes parts) =>
                {
                        if (car != null)
                        {
                                // The mid pair is reached only through the mid stay check in
                                // SetupCarPart, so these slots stay empty on cars without a mid
                                // stay.
                                car.SetParts(PartsType.roller, PartsID.MLRoller, parts, rollerDict);
                                car.SetParts(PartsType.roller, PartsID.MRRoller, parts, rollerDict);
                        }
                        if (callback != null) callback();
                });
        }

        /// <summary>후륜을 세팅해주는 함수</summary>
        public static void SetRearRoller(ModelCar car, string partsId, System.Action callback = null)
        {
                Dictionary<string, object> rollerDict = GameDataManager.PartsDataManager.GetPartsDict(partsId);

                ResourcesManager.LoadPartsResource(partsId, (Parts3DRes parts) =>
                {
                        if (car != null)
                        {
                                // The rear pair mirrors the front and mid roller handling, using
                                // the rear-left and rear-right slots.
                                car.SetParts(PartsType.roller, PartsID.RLRoller, parts, rollerDict);
                                car.SetParts(PartsType.roller, PartsID.RRRoller, parts, rollerDict);
                        }
                        if (callback != null) callback();
                });
        }


}

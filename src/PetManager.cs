/*
 * Applies pet changes to the current user's pet dictionary, keyed by petID, and announces each
 * change through static events and alert updates. Each method updates the stored Pet first, so
 * handlers see the new state. It then raises OnAnyUpdate with a list of the affected pets, then
 * the specific event, and finally refreshes upgrade notifications. Handlers receive the stored
 * instances rather than the passed objects. Activation and deactivation raise only their specific
 * events.
 */
using UnityEngine;
using System.Collections.Generic;
using ServerObjects;
using DB;

public class PetManager
{
	public delegate void AnyUpdated(List<Pet> petsUpdated, string source);
	//***** Event: OnAnyUpdate, called when ANY pet property is changed
	public static event AnyUpdated OnAnyUpdate;

	public delegate void NewPetAdded(Pet pet, string source);
	//***** Event: OnNewPetAdded, calls delegate method if a new pet is added
	public static event NewPetAdded OnNewPetAdded;

	public delegate void PetEquipped(Pet pet, string source);
	//***** Event: OnPetEquipped, calls delegate method if a pet is equipped
	public static event PetEquipped OnPetEquipped;

	public delegate void PetUnequipped(Pet pet, string source);
	//***** Event: OnPetUnequipped, calls delegate method if a pet is unequipped
	public static event PetUnequipped OnPetUnequipped;

	public delegate void PetUpgraded(Pet pet, string source);
	//***** Event: OnPetUpgraded, calls delegate method if a pet is upgraded
	public static event PetUpgraded OnPetUpgraded;

	public delegate void PetActivated(Pet pet, string source);
	//***** Event: OnPetActivated, calls delegate method if a pet is activated
	public static event PetActivated OnPetActivated;

	public delegate void PetDeactivated(Pet pet, string source);
	//***** Event: OnPetDeactivated, calls delegate method if a pet is deactivated
	public static event PetDeactivated OnPetDeactivated;

	public delegate void PetSold(Pet pet, string source);
	//***** Event: OnPetSold, calls delegate method if a pet is removed from collection (most likely was sold)
	public static event PetSold OnPetSold;

	//***** addPet()
	//*****
	//***** This method adds a pet to the dictionary, raises the pet events and notifies the alert manager
	//*****
	//***** parameters - Pet pet - object defining the pet we want to add to the dictionary
	//*****
	//***** returns - void
	//*****
	public static void addPet(Pet pet, string source)
	{
		// The duplicate check uses the incoming pet's petID before FromServer converts it; a
		// duplicate leaves the stored pet untouched and raises no events.
		if (BlitzHelper.currentUser.pets.ContainsKey(pet.petID))
		{
			Debug.LogError("pet ID " + pet.id + " already exists!");
			return;
		}

        // The converted object, not the argument, is the one that gets stored and passed to
        // handlers.
        pet = Pet.FromServer(pet);

		//***** Actually add the pet to the dictionary now (and then teh event handlers will do their thang
		BlitzHelper.currentUser.pets[pet.petID] = pet;

		//***** See if we have any assigned event handlers for this event
		if(OnNewPetAdded != null)
			OnNewPetAdded(pet, source);

		//***** See if we have any handlers for the OnAnyUpdate event
		if(OnAnyUpdate != null)
		{
			//***** The OnAnyUpdate() event takes a list of pets to note updating, so create a pseudo list
			List<Pet> tempList = new List<Pet>();
            tempList.Add(pet);
			
			//***** Call any assigned handlers
			OnAnyUpdate(tempList, source);
		}

        // The new-pet alert is keyed by petID, which is how RemovePet clears it.
        AlertManager.Notify(pet.petID, AlertManager.AlertType.New, AlertManager.AlertCategory.Pet);
        AlertManager.UpdateUpgradeNotifications();
	}

	public static void addPets(Pet[] pets, string source)
	{
		List<Pet> petList = new List<Pet>();

		// Unlike addPet, each pet is converted before the duplicate check; skipped duplicates are
		// left out of the events and of the added list.
		foreach (Pet pet in pets)
		{
			//Add pet to list of added pets
            Pet bPet = Pet.FromServer(pet);

			if (BlitzHelper.currentUser.pets.ContainsKey(bPet.petID))
			{
				Debug.LogError("pet ID " + bPet.petID + " already exists!");
				continue;
			}

			BlitzHelper.currentUser.pets[bPet.petID] = bPet;

			petList.Add(bPet);

			AlertManager.Notify(bPet.petID, AlertManager.AlertType.New, AlertManager.AlertCategory.Pet);
		}

		// Replaced on every call with this batch only, so an empty array or a batch of only
		// duplicates leaves it empty.
		BattleOverData.petsAdded = petList;

		//***** See if we have any assigned event handlers for this event
		if (OnNewPetAdded != null)
		{
			// Per-pet events run only after the whole batch is stored, so a handler for one pet
			// already sees the others in the dictionary.
			foreach (Pet pet in petList)
			{
				OnNewPetAdded(pet, source);
			}
		}

		//***** See if we have any handlers for the OnAnyUpdate event
		if (OnAnyUpdate != null)
		{
			// One OnAnyUpdate covers the whole batch, and it is raised even when the list is
			// empty.
			OnAnyUpdate(petList, source);
		}

		AlertManager.UpdateUpgradeNotifications();
	}

	public static void RemovePet(PetRemovedObj aPet, string source)
	{
        if (BlitzHelper.currentUser.pets.ContainsKey(aPet.petID))
        {

			// The stored instance is kept so handlers can still inspect it after it leaves the
			// dictionary.
			Pet petRemoved = BlitzHelper.currentUser.pets[aPet.petID];
			//***** Remove the pet from the dictionary
			BlitzHelper.currentUser.pets.Remove(aPet.petID);

			//***** See if we have any handlers for the OnAnyUpdate event
			if (OnAnyUpdate != null)
            {
				//***** The OnAnyUpdate() event takes a list of pets to note updating, so create a pseudo list
				List<Pet> tempList = new List<Pet>();
				tempList.Add(petRemoved);

				OnAnyUpdate(tempList, source);
			}

			if (OnPetSold != null)
            {
				OnPetSold(petRemoved, source);
			}
		}
		// Runs even when the pet was not found, so a leftover new-pet alert for that ID is still
		// cleared.
		AlertManager.Unnotify(aPet.petID, AlertManager.AlertType.New, AlertManager.AlertCategory.Pet);

		AlertManager.UpdateUpgradeNotifications();
	}

	public static void UnequipPet(PetUnequippedObj aPet, string source)
	{
		if(BlitzHelper.currentUser.pets != null)
		{
			// An unknown ID raises nothing and also skips the upgrade notification refresh.
			if(BlitzHelper.currentUser.pets.ContainsKey(aPet.petID))
			{
				Pet petUnequipped = BlitzHelper.currentUser.pets[aPet.petID];
				UnequipPet(petUnequipped, source);
			}
		}
	}

	public static void UnequipPet(Pet pet, string source)
	{
		//***** Make sure we have the pet already in our list
		if(BlitzHelper.currentUser.pets != null)
		{
            if (BlitzHelper.currentUser.pets.ContainsKey(pet.petID))
            {
				//***** Set the unit ID to 0
				BlitzHelper.currentUser.pets[pet.petID].unitID = 0;

				//***** ...AND Make sure to set the active flag to false
				BlitzHelper.currentUser.pets[pet.petID].active = false;

				//***** See if we have any handlers for the OnAnyUpdate event
				if (OnAnyUpdate != null)
				{
					//***** The OnAnyUpdate() event takes a list of pets to note updating, so create a pseudo list
					List<Pet> tempList = new List<Pet>();
					tempList.Add(BlitzHelper.currentUser.pets[pet.petID]);
					
					OnAnyUpdate(tempList, source);
				}

				if (OnPetUnequipped != null)
				{
					OnPetUnequipped(BlitzHelper.currentUser.pets[pet.petID], source);
				}
            }
		}

		// Unlike the PetUnequippedObj overload, this refresh runs even when no stored pet matched.
		AlertManager.UpdateUpgradeNotifications();
	}

	public static void EquipPet(Pet pet, string source)
	{

		//***** Make sure we have the pet already in our list
		if(BlitzHelper.currentUser.pets != null)
		{
            // Only unitID is copied from the argument; the stored pet's active flag and other
            // fields stay as they were.
            if (BlitzHelper.currentUser.pets.ContainsKey(pet.petID))
            {
				//***** Set the unit ID to whatever was passed in
				BlitzHelper.currentUser.pets[pet.petID].unitID = pet.unitID;
				
				//***** See if we have any handlers for the OnAnyUpdate event
				if (OnAnyUpdate != null)
				{
					//***** The OnAnyUpdate() event takes a list of pets to note updating, so create a pseudo list
					List<Pet> tempList = new List<Pet>();
					tempList.Add(BlitzHelper.currentUser.pets[pet.petID]);
					
					OnAnyUpdate(tempList, source);
				}

				if (OnPetEquipped != null)
				{
					OnPetEquipped(BlitzHelper.currentUser.pets[pet.petID], source);
				}
            }
		}

		AlertManager.UpdateUpgradeNotifications();
	}

	public static void UpgradePet(Pet pet, string source)
	{

		if (BlitzHelper.currentUser.pets.ContainsKey(pet.petID))
        {

			// Only the level is copied from the argument onto the stored pet.
			int level = BlitzHelper.currentUser.pets[pet.petID].level = pet.level;

			//***** See if we have any handlers for the OnAnyUpdate event
			if (OnAnyUpdate != null)
            {
				//***** The OnAnyUpdate() event takes a list of pets to note updating, so create a pseudo list
				List<Pet> tempList = new List<Pet>();
				tempList.Add(BlitzHelper.currentUser.pets[pet.petID]);
				
				OnAnyUpdate(tempList, source);
			}

			if (OnPetUpgraded != null)
			{
				OnPetUpgraded(BlitzHelper.currentUser.pets[pet.petID], source);
			}
		}

		AlertManager.UpdateUpgradeNotifications();
	}

	public static void ActivatePet(Pet pet, string source)
	{

		//***** Make sure we have the pet already in our list
		if(BlitzHelper.currentUser.pets != null)
		{

            if (BlitzHelper.currentUser.pets.ContainsKey(pet.petID))
            {
				//***** Set the active flag
				BlitzHelper.currentUser.pets[pet.petID].active = true;

				//update in-memory object - this is how the server was telling us this pet got activated
				pet.active = true;

				if (OnPetActivated != null)
				{
					OnPetActivated(BlitzHelper.currentUser.pets[pet.petID], source);
				}
            }

		}
	}

	public static void DeactivatePet(Pet pet, string source)
	{

		//***** Make sure we have the pet already in our list
		if(BlitzHelper.currentUser.pets != null)
		{
            if (BlitzHelper.currentUser.pets.ContainsKey(pet.petID))
            {
				//***** Clear the active flag
				BlitzHelper.currentUser.pets[pet.petID].active = false;

				//update in-memory object - this is how the server was telling us this pet got de-activated
				pet.active = false;

				if (OnPetDeactivated != null)
				{
					OnPetDeactivated(BlitzHelper.currentUser.pets[pet.petID], source);
				}
            }
		}
	}
}
